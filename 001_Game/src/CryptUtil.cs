using System;
using System.IO;
using System.Security.Cryptography;
using UnityEngine;
using System.Text;
using Ionic.Zlib;

public class CryptUtil {
	public CryptUtil () {
	}

	public static byte[] Encrypt(byte[] bytes, string key, string iv) {
		var aes = CreateAes(key,iv);

		var encStream = new MemoryStream();
		var crypStream = new CryptoStream(encStream, aes.CreateEncryptor(), CryptoStreamMode.Write);

		crypStream.Write(bytes, 0, bytes.Length);
		crypStream.FlushFinalBlock();
		return encStream.ToArray();
	}



	public static byte[] Decrypt(byte[] bytes,string key,string iv) {
		var aes = CreateAes(key,iv);

		//--- 複合化処理 ---.
		var decStream = new MemoryStream(bytes);
		var crypStream= new CryptoStream(decStream,
			aes.CreateDecryptor(), CryptoStreamMode.Read);

		//--- 結果を取得 ---.
		byte[] result = new byte[bytes.Length];
		for (int n, off = 0; (n = crypStream.Read(result, off, result.Length - off)) > 0; off += n) { }

		return result;
	}

	private static AesManaged CreateAes(string key, string iv) {
		var aes = new AesManaged ();
		aes.Mode = CipherMode.CBC;
		aes.Padding = PaddingMode.PKCS7;
		aes.Key = Convert.FromBase64String (key);
		aes.IV = Convert.FromBase64String (iv);
		return aes;
	}
	private static AesManaged CreateAes256(string key, string iv) {
		var aes = new AesManaged ();
		aes.KeySize = 256;
		aes.Mode = CipherMode.CBC;
		aes.Padding = PaddingMode.PKCS7;
		// The placeholder key and IV are fitted to the cipher's sizes (zero-padded or cut).
		aes.Key = Fit(System.Text.Encoding.Default.GetBytes(key), 32);
		aes.IV = Fit(System.Text.Encoding.Default.GetBytes(iv), 16);
		return aes;
	}
	private static byte[] Fit(byte[] bytes, int size) {
		Array.Resize(ref bytes, size);
		return bytes;
	}
	public static byte[] Decrypt256(byte[] bytes,string key,string iv) {
		var aes = CreateAes256(key,iv);

		//--- 複合化処理 ---.
		var decStream = new MemoryStream(bytes);
		var crypStream= new CryptoStream(decStream,
			aes.CreateDecryptor(), CryptoStreamMode.Read);

		//--- 結果を取得 ---.
		byte[] result = new byte[bytes.Length];
		crypStream.Read(result, 0, result.Length);

		return result;
	}
	public static string Decrypt256FromBase64ToString(string base64,string key,string iv) {
		var bytes = Convert.FromBase64String( base64 );
		return ZlibStream.UncompressString(Decrypt256(bytes, key, iv));
	}

	public static string GetMd5String( string input ) {
		var hash = GetMd5(input);

		var hexStr = new StringBuilder();
		for (int i = 0;i < hash.Length; i++) {
			// 16進数に
			hexStr.Append(hash[i].ToString("x2"));
		}
		return hexStr.ToString();
	}

	public static byte[] GetMd5(string input) {
		return GetMd5(Encoding.Default.GetBytes(input));
	}

	public static byte[] GetMd5(byte[] data) {
		return new MD5CryptoServiceProvider().ComputeHash(data);
	}
}
