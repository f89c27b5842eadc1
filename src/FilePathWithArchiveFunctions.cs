/*
 * Keeps an ordered list of file entries in an untyped ArrayList and hands out an enumerator that
 * walks that live list by index, so foreach works over it. Clone and AddRange copy references
 * only, so both lists then share the same entry objects.
 */
using System;
using System.Collections;

namespace SOLTATOR.FPWAF
{
	/// <summary>
	/// FilePathWithArchiveFunctions
	/// </summary>
	[Serializable]
	public class FilePathWithArchiveFunctions : IEnumerable,ICloneable
	{

		ArrayList filePathWithArchiveFunctions = new ArrayList();

		public int Count
		{
			get
			{
				return filePathWithArchiveFunctions.Count;
			}
		}

		public void AppendFilePathWithArchiveFunction(FilePathWithArchiveFunction filePathWithArchiveFunction)
		{
			filePathWithArchiveFunctions.Add(filePathWithArchiveFunction);
		}
		public int Length
		{
			get
			{
				return filePathWithArchiveFunctions.Count;
			}
		}

		public IEnumerator GetEnumerator()
		{
			return new FilePathWithArchiveFunctionEnumerator(this);
		}

		public FilePathWithArchiveFunction this[int index]
		{
			get
			{
				// Casts the stored object back; an index outside 0 to Count-1 makes ArrayList
				// throw.
				return (FilePathWithArchiveFunction)filePathWithArchiveFunctions[index];
			}
		}

		public void Remove(FilePathWithArchiveFunction filePathWithArchiveFunction)
		{
			// Entries do not override Equals, so this drops the first item that is the very same
			// object; an equal-valued copy or a missing entry changes nothing.
			filePathWithArchiveFunctions.Remove(filePathWithArchiveFunction);
		}

		public void AddRange(FilePathWithArchiveFunctions filePathWithArchiveFunctions)
		{
			foreach(FilePathWithArchiveFunction filePathWithArchiveFunction in filePathWithArchiveFunctions)
			{
				this.filePathWithArchiveFunctions.Add(filePathWithArchiveFunction);
			}
		}

		public void Clear()
		{
			filePathWithArchiveFunctions.Clear();
		}

		public void Sort(IComparer iComparer)
		{
			filePathWithArchiveFunctions.Sort(iComparer);
		}

		public object Clone()
		{
			FilePathWithArchiveFunctions clone = new FilePathWithArchiveFunctions();
			foreach(FilePathWithArchiveFunction filePathWithArchiveFunction in filePathWithArchiveFunctions)
			{
				clone.AppendFilePathWithArchiveFunction(filePathWithArchiveFunction);
			}
			return clone;
		}


	}
	public class FilePathWithArchiveFunctionEnumerator : IEnumerator
	{
		private FilePathWithArchiveFunctions filePathWithArchiveFunctions;
		private int index = -1;

		public FilePathWithArchiveFunctionEnumerator(FilePathWithArchiveFunctions filePathWithArchiveFunctions)
		{
			this.filePathWithArchiveFunctions = filePathWithArchiveFunctions;
		}
		public object Current
		{
			get { return filePathWithArchiveFunctions[index]; }
		}
        
		public bool MoveNext()
		{
			// Reads Length on each call, so the walk sees changes made during it; with three items
			// index becomes 0, 1, 2, then 2 < 2 stops it, and an empty list stops at once.
			if (index < filePathWithArchiveFunctions.Length - 1)
			{
				index++;
				return true;
			}
			return false;
		}

		public void Reset()
		{
			index = -1;
		}
	}
}
