/*
 * Two data contracts for serialized reports. Analytics carries the client's identity, language,
 * channel, hash, proxy mode and version together with an update's key, channel, time and file
 * lists. AnalyticsError carries the same client fields plus an error code and message. Only
 * members marked DataMember are written, under their property names.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace com.rational.ag.loader.entities
{
	// **********************************************************************************************
	//
	//  Analytics reports (update and error)
	//
	// **********************************************************************************************
	[DataContract]
	public class Analytics {
		[DataMember]
		public string clientId { get; set; }
		[DataMember]
		public string clientLanguage { get; set; }
		[DataMember]
		public string clientKey { get; set; }
		[DataMember]
		public string clientChannel { get; set; }
		[DataMember]
		public string clientHash { get; set; }
		[DataMember]
		public string clientProxyMode { get; set; }
		[DataMember]
		public string clientVersion { get; set; }
		[DataMember]
		public string softwareKey { get; set; }
		[DataMember]
		public string softwareChannel { get; set; }
		[DataMember]
		public string updateKey { get; set; }
		[DataMember]
		public long updateTime { get; set; }
		/// <summary>
		/// Both file lists reuse SoftwareUpdateFile, so that type's own data contract decides how
		/// each file appears in the report.
		/// </summary>
		[DataMember]
		public List<SoftwareUpdateFile> updateDownloadFiles { get; set; }
		[DataMember]
		public List<SoftwareUpdateFile> updateDecompressFiles { get; set; }
	}

	[DataContract]
	public class AnalyticsError {
		[DataMember]
		public string clientId { get; set; }
		[DataMember]
		public string clientLanguage { get; set; }
		[DataMember]
		public string clientKey { get; set; }
		[DataMember]
		public string clientChannel { get; set; }
		[DataMember]
		public string clientHash { get; set; }
		[DataMember]
		public string clientProxyMode { get; set; }
		/// <summary>
		/// Code and message are independent fields; nothing here ties one to the other.
		/// </summary>
		[DataMember]
		public int errorCode { get; set; }
		[DataMember]
		public string errorMessage { get; set; }
	}
}
