/*
 * JSON data contracts for the server's update configuration. SoftwareUpdate maps the server's
 * update-prefixed names onto short properties. descriptionImage, downloadFiles, decompressFiles,
 * size and update are not data members and are filled on the client.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows.Media.Imaging;

namespace com.rational.ag.loader.entities
{
	// **********************************************************************************************
	//
	//  Update structure
	//
	// **********************************************************************************************
	[DataContract]
	public class Software {
		/// <summary>
		/// Members without a Name use the property name as their JSON key.
		/// </summary>
		[DataMember]
		public string key { get; set; }
		[DataMember]
		public string channel { get; set; }
	}
	
	[DataContract]
	public class SoftwareUpdate {
		[DataMember(Name="updateKey")]
		public string key { get; set; }
		[DataMember(Name="updateHash")]
		public string hash { get; set; }
		[DataMember(Name="updateNumber")]
		public string number { get; set; }
		[DataMember(Name="updateChannel")]
		public string channel { get; set; }
		[DataMember(Name="updateCreated")]
		public string created { get; set; }
		[DataMember(Name="updateFiles")]
		public SoftwareUpdateFile[] files { get; set; }
		[DataMember(Name="hasUpdateImage")]
		public bool hasUpdateImage { get; set; }
		
		public BitmapImage descriptionImage { get; set; }
		public List<SoftwareUpdateFile> downloadFiles;
		public List<SoftwareUpdateFile> decompressFiles;
		public long size { get; set; }
		public bool update { get; set; }

		#region Methods
		/// <summary>
		/// Returns true when files holds an entry with the same path whose hash equals the
		/// argument's, or when the argument's size is 0 regardless of hash. clean uses this to keep
		/// old files that the new update still lists.
		/// </summary>
		public bool containsFile(SoftwareUpdateFile file) {
			foreach(SoftwareUpdateFile f in files) {
				if(file.path.Equals(f.path)) {
					if(f.hash.Equals(file.hash) || file.size == 0) {
						return true;
					}
				}
			}

			return false;
		}
		#endregion
	}
}
