/// <summary>
/// Hashes a string FNV-1a style over its UTF-16 chars; null gives 0.
/// </summary>
internal sealed class StringHasher {
	internal static uint ComputeStringHash (string s) {
		uint num = 0;
		if (s != null) {
			num = 2166136261u;
			for (int i = 0; i < s.Length; i++) {
				num = (s [i] ^ num) * 16777619;
			}
		}
		return num;
	}
}
