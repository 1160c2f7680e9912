// Replaces the maker's library (com.beltelor.Cryptography): a SHA-256 hash of a text.
using System;
using System.Security.Cryptography;
using System.Text;

namespace com.beltelor.Cryptography {
  public struct CryptoHash {
    readonly byte[] bytes;
    CryptoHash(byte[] bytes) { this.bytes = bytes; }

    public static CryptoHash calculate(string text) => new CryptoHash(SHA256.HashData(Encoding.UTF8.GetBytes(text)));
    public string asString() => Convert.ToHexStringLower(bytes);
  }
}
