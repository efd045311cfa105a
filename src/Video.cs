/*
 * A serialisable video record whose file bytes can be loaded from disk and checked against a
 * stored Base64 SHA-1 hash. LoadFileData must run before GenerateFileHash or VerifyHashFromVideo,
 * because both throw HashCheckException when the data is null or empty.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Cryptography;

namespace Libs
{
	[DataContract]
	public class Video
	{
		public Video()
		{
			this.videoSha1 = null;
		}

		public void LoadFileData(string basePath)
		{
			this.FileData = File.ReadAllBytes(Path.Combine(basePath, this.FilePath));
		}

		private string InternalGenerateFileHash()
		{
			if (this.FileData == null || this.FileData.Length == 0)
			{
				throw new HashCheckException("FilePath is invalid. You must load the file First.");
			}
			using (SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider())
			{
				return Convert.ToBase64String(sha1.ComputeHash(this.FileData));
			}
		}

		public void GenerateFileHash()
		{
			this.videoSha1 = this.InternalGenerateFileHash();
		}

		/// <summary>
		/// Returns false while no hash has been generated, since the stored value is then null.
		/// </summary>
		public bool VerifyHashFromVideo()
		{
			return this.InternalGenerateFileHash() == this.videoSha1;
		}

		[DataMember]
		public DateTime VideoStart;

		[DataMember]
		public DateTime VideoEnd;

		[DataMember]
		public string FilePath;

		[DataMember]
		public byte[] FileData;

		[DataMember]
		private string videoSha1;
	}
}
