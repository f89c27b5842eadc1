/*
 * Holds one file entry's location and metadata in private fields behind get/set properties that
 * store whatever they are given without checks, and Clone copies every field into a new instance
 * so the copy can be changed without touching the original.
 */
using System;
using SOLTATOR.CommonClass;

namespace SOLTATOR.FPWAF
{
	///<summary>
	///Summary description for FilePathWithArchiveFunction.
	///</summary>
	[Serializable]
	public class FilePathWithArchiveFunction : ICloneable
	{
		
		/// <summary>
		/// Starts as an empty string, whereas path and libraryPath start as null until they are
		/// assigned.
		/// </summary>
		private string fileName = string.Empty;

		public long FileNum
		{
			get
			{
				return fileNum;
			}
			set
			{
				fileNum = value;
			}
		}

		private DateTime dateTime;

		public DateTime WriteTime
		{
			get
			{
				return dateTime;
			}
			set
			{
				dateTime = value;
			}
		}

		private TTFACCFileType fileType;

		private string libraryPath;

		private string path;

		/// <summary>
		/// Starts at -1 and keeps that value unless FileSize is set; Clone copies it as is.
		/// </summary>
		private long fileSize = -1;

		public string LibraryPath
		{
			get
			{
				return libraryPath;
			}
			set
			{
				libraryPath = value;
			}
		}

		public long FileSize
		{
			get
			{
				return fileSize;
			}
			set
			{
				fileSize = value;
			}
		}

		private long fileNum;

		private uint position;

		private int susieControlIndex;

		private bool susieArchive;

		public uint Position
		{
			get
			{
				return position;
			}

			set
			{
				position = value;
			}
		}

		public int SusieControlIndex
		{
			get
			{
				return susieControlIndex;
			}
			set
			{
				susieControlIndex = value;
			}
		}

		public bool SusieArchive
		{
			get
			{
				return susieArchive;
			}
			set
			{
				susieArchive = value;
			}
		}

		public string FileName
		{
			get
			{
				return fileName;
			}
			set
			{
				fileName = value;
			}
		}

		public string Path
		{
			get
			{
				return path;
			}
			set
			{
				path = value;
			}
		}

		public TTFACCFileType TTFACCFileType
		{
			get
			{
				return fileType;
			}
			set
			{
				fileType = value;
			}
		}

		public object Clone()
		{
			// Assigns the ten backing fields directly rather than through the properties; a field
			// added to the class must also be copied here, or the clone gets that field's default.
			FilePathWithArchiveFunction clone = new FilePathWithArchiveFunction();
			clone.dateTime = dateTime;
			clone.fileName = fileName;
			clone.fileNum = fileNum;
			clone.fileSize = fileSize;
			clone.fileType = fileType;
			clone.libraryPath = libraryPath;
			clone.path = path;
			clone.position = position;
			clone.susieControlIndex = susieControlIndex;
			clone.susieArchive = susieArchive;
			return clone;
		}
		
	}
}
