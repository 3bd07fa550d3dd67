/*
 * Describes one file of an update. id names the downloaded gzip under update/, and path is where
 * its content goes. hash and size describe the decompressed file, hashGzip and sizeGzip the
 * compressed one, and percent is client-side progress.
 */
using System.Runtime.Serialization;

namespace com.rational.ag.loader.entities
{
	// **********************************************************************************************
	//
	//  SoftwareUpdateFile
	//
	// **********************************************************************************************
	[DataContract]
	public class SoftwareUpdateFile {
		[DataMember(Name="fileId")]
		public int id { get; set; }
		[DataMember(Name="filePath")]
		public string path { get; set; }
		[DataMember(Name="fileHash")]
		public string hash { get; set; }
		[DataMember(Name="fileHashGzip")]
		public string hashGzip { get; set; }
		[DataMember(Name="fileSize")]
		public long size { get; set; }
		[DataMember(Name="fileSizeGzip")]
		public long sizeGzip { get; set; }
		
		// file process percentage
		public int percent { get; set; }
	}
}
