// Stand-in for Unity User Reporting's report types (Unity.Cloud.UserReporting): the report, its named values, attachments and screenshots.
using System;
using System.Collections.Generic;

namespace Unity.Cloud.UserReporting
{
	public struct UserReportNamedValue
	{
		public UserReportNamedValue(string name, string value)
		{
			Name = name;
			Value = value;
		}

		public string Name { get; set; }
		public string Value { get; set; }
	}

	public struct UserReportAttachment
	{
		public UserReportAttachment(string name, string fileName, string contentType, byte[] data)
		{
			Name = name;
			FileName = fileName;
			ContentType = contentType;
			DataBase64 = Convert.ToBase64String(data);
			DataIdentifier = null;
		}

		public string Name { get; set; }
		public string FileName { get; set; }
		public string ContentType { get; set; }
		public string DataBase64 { get; set; }
		public string DataIdentifier { get; set; }
	}

	public struct UserReportScreenshot
	{
		public int FrameNumber { get; set; }
		public int Width { get; set; }
		public int Height { get; set; }
		// The PNG, base 64.
		public string DataBase64 { get; set; }
	}

	public class UserReport
	{
		public UserReport()
		{
			Identifier = Guid.NewGuid().ToString("N");
			CreatedOn = DateTime.UtcNow;
			Attachments = new List<UserReportAttachment>();
			DeviceMetadata = new List<UserReportNamedValue>();
			Dimensions = new List<UserReportNamedValue>();
			Fields = new List<UserReportNamedValue>();
			Screenshots = new List<UserReportScreenshot>();
		}

		public string Identifier { get; set; }
		public string ProjectIdentifier { get; set; }
		public DateTime CreatedOn { get; set; }
		public string Summary { get; set; }
		public List<UserReportAttachment> Attachments { get; set; }
		public List<UserReportNamedValue> DeviceMetadata { get; set; }
		public List<UserReportNamedValue> Dimensions { get; set; }
		public List<UserReportNamedValue> Fields { get; set; }
		public List<UserReportScreenshot> Screenshots { get; set; }
		public UserReportScreenshot Thumbnail { get; set; }
	}
}
