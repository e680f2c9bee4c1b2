namespace UnityEngine.Purchasing.Security {
	/// <summary>
	/// Google Play public key, obfuscated the way Unity IAP generates it next to AppleTangle. The
	/// key isn't part of the sources, so this one holds none.
	/// </summary>
	public class GooglePlayTangle
	{
		public GooglePlayTangle() {
		}

		public static byte[] Data() { return Obfuscator.DeObfuscate(data, order, key); }
		private static byte[]  data = new byte[0];
		private static int[] order = new int[0];
		private static int key = 0;
	}
}
