/*
 * Holds the settings for one mount: share name, mount type and path, plus five optional strings.
 * For each optional string, null marks it as absent, and the matching Has property reports whether
 * it is set. The copy constructor copies each field. Equality, hashing and ToString all cover the
 * same eight fields, so two instances are equal exactly when every field matches.
 */
using System.Text;

namespace Ixvera.IFace.Fileexporteri
{
	public class MountAttributes
	{
		public string ShareName { get; set; } = "";
		public MountType MountType { get; set; }
		public string Path { get; set; } = "";
		/// <summary>
		/// Each Has property tests for null only, so an empty string still counts as present.
		/// </summary>
		public bool HasDomainName { get { return DomainName != null; } }
		public string DomainName { get; set; }
		public bool HasUserName { get { return UserName != null; } }
		public string UserName { get; set; }
		public bool HasPassword { get { return Password != null; } }
		public string Password { get; set; }
		public bool HasDriveletter { get { return Driveletter != null; } }
		public string Driveletter { get; set; }
		public bool HasShareDescription { get { return ShareDescription != null; } }
		public string ShareDescription { get; set; }

		public MountAttributes()
		{
		}

		/// <summary>
		/// Copies each field by assignment; orig must not be null.
		/// </summary>
		public MountAttributes(MountAttributes orig)
		{	
			ShareName = orig.ShareName;
			MountType = orig.MountType;
			Path = orig.Path;
			DomainName = orig.DomainName;
			UserName = orig.UserName;
			Password = orig.Password;
			Driveletter = orig.Driveletter;
			ShareDescription = orig.ShareDescription;
		}

		/// <summary>
		/// Combines the field hashes with XOR and skips null strings, so two instances that are
		/// equal under == get the same hash. Swapping identical values between two fields leaves
		/// the hash unchanged.
		/// </summary>
		public override int GetHashCode()
		{
			int myHashCode = 0;

			if (ShareName != null)
			{
				myHashCode ^= ShareName.GetHashCode();
			}
			myHashCode ^= MountType.GetHashCode();
			if (Path != null)
			{
				myHashCode ^= Path.GetHashCode();
			}
			if (DomainName != null)
			{
				myHashCode ^= DomainName.GetHashCode();
			}
			if (UserName != null)
			{
				myHashCode ^= UserName.GetHashCode();
			}
			if (Password != null)
			{
				myHashCode ^= Password.GetHashCode();
			}
			if (Driveletter != null)
			{
				myHashCode ^= Driveletter.GetHashCode();
			}
			if (ShareDescription != null)
			{
				myHashCode ^= ShareDescription.GetHashCode();
			}

			return myHashCode;
		}

		public override bool Equals(object obj)
		{
			// Any argument that is not a MountAttributes, null included, yields false before the
			// operator runs.
			if (!(obj is MountAttributes)) return false;

			return this == (MountAttributes)obj;
		}

		/// <summary>
		/// Returns early for the same reference (including both null) and for exactly one null.
		/// Otherwise it compares every field, and string == compares contents rather than
		/// references.
		/// </summary>
		public static bool operator==(MountAttributes lhs, MountAttributes rhs)
		{
			bool equal = true;

			if (ReferenceEquals(lhs, rhs))
			{
				return true;
			}
 
			if (ReferenceEquals(lhs, null) || ReferenceEquals(rhs, null))
			{
				return false;
			}

			// All eight comparisons run even after one fails, because &= does not short-circuit.
			equal &= lhs.ShareName == rhs.ShareName;
			equal &= lhs.MountType == rhs.MountType;
			equal &= lhs.Path == rhs.Path;
			equal &= lhs.DomainName == rhs.DomainName;
			equal &= lhs.UserName == rhs.UserName;
			equal &= lhs.Password == rhs.Password;
			equal &= lhs.Driveletter == rhs.Driveletter;
			equal &= lhs.ShareDescription == rhs.ShareDescription;
			return equal;
		}

		public static bool operator!=(MountAttributes lhs, MountAttributes rhs)
		{
			return !(lhs == rhs);
		}

		/// <summary>
		/// Produces a single line of name=value pairs separated by '; ', writing 'none' for any
		/// null field.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();

			sb.Append("MountAttributes");
			if (ShareName != null)
			{
				sb.Append("; share_name="+ShareName.ToString());
			}
			else
			{
				sb.Append("; share_name='none'");
			}
			sb.Append("; mount_type="+MountType.ToString());
			if (Path != null)
			{
				sb.Append("; path="+Path.ToString());
			}
			else
			{
				sb.Append("; path='none'");
			}
			if (DomainName != null)
			{
				sb.Append("; domain_name="+DomainName.ToString());
			}
			else
			{
				sb.Append("; domain_name='none'");
			}
			if (UserName != null)
			{
				sb.Append("; user_name="+UserName.ToString());
			}
			else
			{
				sb.Append("; user_name='none'");
			}
			if (Password != null)
			{
				// Only the presence of the password is printed, so the credential stays out of logs.
				sb.Append("; password='***'");
			}
			else
			{
				sb.Append("; password='none'");
			}
			if (Driveletter != null)
			{
				sb.Append("; driveletter="+Driveletter.ToString());
			}
			else
			{
				sb.Append("; driveletter='none'");
			}
			if (ShareDescription != null)
			{
				sb.Append("; share_description="+ShareDescription.ToString());
			}
			else
			{
				sb.Append("; share_description='none'");
			}

			return sb.ToString();
		}
	}
}
