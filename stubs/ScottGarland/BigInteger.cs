// Stand-in for ScottGarland's BigInteger (the Diffie-Hellman maths of RPCManager), on System.Numerics.BigInteger.
using System;

namespace ScottGarland
{
	public class BigInteger
	{
		readonly System.Numerics.BigInteger value;

		BigInteger(System.Numerics.BigInteger value) { this.value = value; }

		// The bytes are the number's magnitude, most significant first.
		public BigInteger(byte[] bytes) { value = new System.Numerics.BigInteger(bytes, true, true); }

		public static implicit operator BigInteger(long value) { return new BigInteger(new System.Numerics.BigInteger(value)); }

		public static BigInteger ModPow(BigInteger b, BigInteger exp, BigInteger mod)
		{
			return new BigInteger(System.Numerics.BigInteger.ModPow(b.value, exp.value, mod.value));
		}

		// Upper-case hex digits, without leading zeros.
		public string ToHexString()
		{
			string hex = value.ToString("X").TrimStart('0');
			return hex.Length == 0 ? "0" : hex;
		}
	}
}
