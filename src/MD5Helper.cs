using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// MD5 checksums of the data files, as lower-case hex strings. A text is hashed through its UTF-8
/// bytes; hashes are compared without regard to case.
/// </summary>
public static class MD5Helper
{
	public static string GetMd5Hash(string input)
	{
		return GetMd5HashForBytes(Encoding.UTF8.GetBytes(input));
	}

	public static string GetMd5HashForBytes(byte[] input)
	{
		using (MD5 md5Hash = MD5.Create())
		{
			byte[] data = md5Hash.ComputeHash(input);

			StringBuilder sBuilder = new StringBuilder();
			for (int i = 0; i < data.Length; i++)
			{
				sBuilder.Append(data[i].ToString("x2"));
			}
			return sBuilder.ToString();
		}
	}

	public static bool VerifyMd5Hash(string input, string hash)
	{
		return StringComparer.OrdinalIgnoreCase.Compare(GetMd5Hash(input), hash) == 0;
	}

	public static bool VerifyMd5HashForBytes(byte[] input, string hash)
	{
		return StringComparer.OrdinalIgnoreCase.Compare(GetMd5HashForBytes(input), hash) == 0;
	}
}
