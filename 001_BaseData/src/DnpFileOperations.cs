using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.IO;
using System.Windows.Forms.Design;
using System.Xml.Serialization;
using BaseData.Dnp;

namespace BaseData
{
	/// <summary>
	/// File Operations Structure
	/// Contains Members Used for File
	///  Operations For All RTU Types
	/// </summary>
	[Serializable]
	[XmlType(TypeName = "FileOperations")]
	public class DnpFileOperations : ICloneable
	{
		#region Public Constructors

		/// <summary>
		/// The default constructor seeds every string with empty and FileData with an empty vector,
		/// so the copy constructor can clone FileData without a null check; MaxBlockSize starts at
		/// 231 even though its DefaultValue attribute says 0.
		/// </summary>
		public DnpFileOperations()
		{
			// Because the DefaultValue attribute is 0 and not 231, XmlSerializer always writes
			// this attribute; dropping it would make a reload keep 231 rather than restore a saved
			// 0.
			this.MaxBlockSize = 231;
			this.UserName = string.Empty;
			this.Password = string.Empty;
			this.LocalFileName = string.Empty;
			this.RemoteFileName = string.Empty;
			// TimeOfCreation has no DefaultValue, so the creation-time clock reading is always
			// written out; a freshly loaded object keeps its constructor time only when the
			// attribute is absent from the XML.
			this.TimeOfCreation = DateTime.Now;
			this.OptionalText = string.Empty;
			this.FileData = new ByteVector();
			this.FileSpecification = string.Empty;
		}

		#endregion

		#region Protected Constructors

		/// <summary>
		/// Copies every field, but only FileData is duplicated; the strings are immutable and the
		/// rest are value types, so the copy shares nothing mutable with the source.
		/// </summary>
		protected DnpFileOperations(DnpFileOperations obj)
		{
			// Rejecting null here keeps the FileData clone below from failing with a less helpful
			// NullReferenceException.
			if (obj == null)
				throw new ArgumentNullException("obj");

			this.UserName = obj.UserName;
			this.Password = obj.Password;
			this.AuthenticationKey = obj.AuthenticationKey;
			this.LocalFileName = obj.LocalFileName;
			this.RemoteFileName = obj.RemoteFileName;
			this.TimeOfCreation = obj.TimeOfCreation;
			this.Permissions = obj.Permissions;
			this.FileSize = obj.FileSize;
			this.OperationalMode = obj.OperationalMode;
			this.MaxBlockSize = obj.MaxBlockSize;
			this.RequestId = obj.RequestId;
			this.FileHandle = obj.FileHandle;
			this.StatusCode = obj.StatusCode;
			this.OptionalText = obj.OptionalText;
			this.BlockNumber = obj.BlockNumber;
			// FileData must be non-null on the source; an object whose FileData was set to null
			// throws here when cloned.
			this.FileData = (ByteVector) obj.FileData.Clone();
			this.FileType = obj.FileType;
			this.FileSpecification = obj.FileSpecification;
		}

		#endregion

		#region Private Members

		private string userName;
		private string password;
		private uint authenticationKey;
		private string localFileName;
		private string remoteFileName;
		private DateTime timeOfCreation;
		private FilePermissions permissions;
		private uint fileSize;
		private FileOperationalModes operationalMode;
		private ushort maxBlockSize;

		private ushort requestId;
		private uint fileHandle;
		private FileStatus statusCode;
		private string optionalText;
		private uint blockNumber;
		private ByteVector fileData;
		private FileTypes fileType;

		private string fileSpecification;

		#endregion

		#region Public Properties

		/// <summary>
		/// Username Used for Authentication.
		/// </summary>
		[XmlAttribute]
		[DefaultValue(typeof (string), "")]
		public string UserName
		{
			get { return this.userName; }
			set { this.userName = value; }
		}

		/// <summary>
		/// Psaaword Used for Authentication.
		/// </summary>
		[XmlAttribute]
		[DefaultValue(typeof (string), "")]
		public string Password
		{
			get { return this.password; }
			set { this.password = value; }
		}

		/// <summary>
		/// Optional Authentication Key
		/// </summary>
		[XmlAttribute]
		[DefaultValue(typeof (uint), "0")]
		public uint AuthenticationKey
		{
			get { return this.authenticationKey; }
			set { this.authenticationKey = value; }
		}

		/// <summary>
		/// Remote File Name. This field is the file name that
		/// appears on the remote file system.
		/// </summary>
		[XmlAttribute]
		[DefaultValue(typeof (string), "")]
		public string RemoteFileName
		{
			get { return this.remoteFileName; }
			set { this.remoteFileName = value; }
		}

		/// <summary>
		/// Local File Name. This field is the file name that
		/// appears on the local file system. This field is
		/// only present within the configuration file and has
		/// no meaning over the DNP3 protocol.
		/// </summary>
		[XmlAttribute]
		[DefaultValue(typeof (string), "")]
		public string LocalFileName
		{
			get { return this.localFileName; }
			set { this.localFileName = value; }
		}

		/// <summary>
		/// File creation time.
		/// </summary>
		[XmlAttribute]
		public DateTime TimeOfCreation
		{
			get { return this.timeOfCreation; }
			set { this.timeOfCreation = value; }
		}

		/// <summary>
		/// File permissions.
		/// </summary>
		[XmlAttribute]
		public FilePermissions Permissions
		{
			get { return this.permissions; }
			set { this.permissions = value; }
		}

		/// <summary>
		/// File specific size.
		/// </summary>
		[XmlAttribute]
		[DefaultValue(typeof (uint), "0")]
		public uint FileSize
		{
			get { return this.fileSize; }
			set { this.fileSize = value; }
		}

		/// <summary>
		/// File operation mode.
		/// </summary>
		[XmlAttribute]
		[DefaultValue(typeof (FileOperationalModes), "Null")]
		public FileOperationalModes OperationalMode
		{
			get { return this.operationalMode; }
			set { this.operationalMode = value; }
		}

		/// <summary>
		/// Maximum block size.
		/// </summary>
		[XmlAttribute]
		[DefaultValue(typeof (ushort), "0")]
		public ushort MaxBlockSize
		{
			get { return this.maxBlockSize; }
			set { this.maxBlockSize = value; }
		}

		/// <summary>
		/// Request Id.
		/// </summary>
		[XmlAttribute]
		[DefaultValue(typeof (ushort), "0")]
		public ushort RequestId
		{
			get { return this.requestId; }
			set { this.requestId = value; }
		}

		/// <summary>
		/// File Handle.
		/// </summary>
		[XmlAttribute]
		[DefaultValue(typeof (uint), "0")]
		public uint FileHandle
		{
			get { return this.fileHandle; }
			set { this.fileHandle = value; }
		}

		/// <summary>
		/// File operation status code.
		/// </summary>
		[XmlAttribute]
		[DefaultValue(typeof (FileStatus), "Success")]
		public FileStatus StatusCode
		{
			get { return this.statusCode; }
			set { this.statusCode = value; }

		}

		/// <summary>
		/// Optional text message.
		/// </summary>
		[XmlAttribute]
		[DefaultValue(typeof (string), "")]
		public string OptionalText
		{
			get { return this.optionalText; }
			set { this.optionalText = value; }
		}

		/// <summary>
		/// File data block number.
		/// </summary>
		[XmlAttribute]
		[DefaultValue(typeof (uint), "0")]
		public uint BlockNumber
		{
			get { return this.blockNumber; }
			set { this.blockNumber = value; }
		}

		/// <summary>
		/// Data field.
		/// </summary>
		public ByteVector FileData
		{
			get { return this.fileData; }
			set { this.fileData = value; }
		}

		/// <summary>
		/// File Type.
		/// </summary>
		[XmlAttribute]
		[DefaultValue(typeof (FileTypes), "Directory")]
		public FileTypes FileType
		{
			get { return this.fileType; }
			set { this.fileType = value; }
		}

		/// <summary>
		/// File Specification
		/// </summary>
		[XmlAttribute]
		[DefaultValue(typeof (string), "")]
		public string FileSpecification
		{
			get { return this.fileSpecification; }
			set { this.fileSpecification = value; }
		}

		#endregion

		#region ICloneable Members

		/// <summary>
		/// Returns a deep copy in the sense above, so editing the clone's FileData never changes
		/// this instance.
		/// </summary>
		public object Clone()
		{
			return new DnpFileOperations(this);
		}

		#endregion
	}
}
