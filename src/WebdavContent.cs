/*
 * Holds a named collection of WebdavFile entries with value semantics. The copy constructor copies
 * each file, == compares the name and the files pairwise in order, and GetHashCode combines the
 * same parts. ToString prints the list through List's own ToString, so the individual files do not
 * appear in its output.
 */
using System;
using System.Text;
using System.Collections.Generic;

namespace Ixvera.IFace.Fileexporteri
{
	public class WebdavContent
	{
		public string Name { get; set; } = "";
		public List<WebdavFile> WebdavFiles { get; set; } = new List<WebdavFile>();

		public WebdavContent()
		{
		}

		public WebdavContent(WebdavContent orig)
		{	

			Name = orig.Name;
			// If orig has a null list, the new instance keeps its empty default list instead of
			// copying null.
			if (orig.WebdavFiles != null)
			{
				WebdavFiles = new List<WebdavFile>(orig.WebdavFiles.Count);
				foreach (WebdavFile t in orig.WebdavFiles)
				{
					WebdavFile t2 = new WebdavFile(t);
					WebdavFiles.Add(t2);
				}
			}
		}

		public override int GetHashCode()
		{
			int myHashCode = 0;

			if (Name != null)
			{
				myHashCode ^= Name.GetHashCode();
			}
			if (WebdavFiles != null)
			{
				// The files are hashed by value, as == compares them, so equal instances hash alike.
				foreach (WebdavFile t in WebdavFiles)
				{
					if (t != null)
					{
						myHashCode ^= t.GetHashCode();
					}
				}
			}

			return myHashCode;
		}

		public override bool Equals(object obj)
		{
			if (!(obj is WebdavContent)) return false;

			return this == (WebdavContent)obj;
		}

		public static bool operator==(WebdavContent lhs, WebdavContent rhs)
		{
			if (ReferenceEquals(lhs, rhs))
			{
				return true;
			}
 
			if (ReferenceEquals(lhs, null) || ReferenceEquals(rhs, null))
			{
				return false;
			}

			bool equal = true;

			equal &= lhs.Name == rhs.Name;
			// The lists must be both null or both non-null; only then are counts and elements
			// compared.
			equal &= ((lhs.WebdavFiles == null && rhs.WebdavFiles == null) || (lhs.WebdavFiles != null && rhs.WebdavFiles != null));
			if (equal && lhs.WebdavFiles != null)
			{
				equal &= lhs.WebdavFiles.Count == rhs.WebdavFiles.Count;
			    // The loop stops at the first mismatching position. Because order matters, [a, b]
			    // and [b, a] are unequal when a and b differ.
			    for (int i = 0; equal && i < lhs.WebdavFiles.Count; ++i)
				{
					equal &= lhs.WebdavFiles[i] == rhs.WebdavFiles[i];
				}
			}
			return equal;
		}

		public static bool operator!=(WebdavContent lhs, WebdavContent rhs)
		{
			return !(lhs == rhs);
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();

			sb.Append("WebdavContent");
			if (Name != null)
			{
				sb.Append("; name="+Name.ToString());
			}
			else
			{
				sb.Append("; name='none'");
			}
			if (WebdavFiles != null)
			{
				sb.Append("; webdav_files="+WebdavFiles.ToString());
			}
			else
			{
				sb.Append("; webdav_files='none'");
			}

			return sb.ToString();
		}
	}
}
