// Stand-in for the community JPEG encoder script (JPGEncoder, JPGTools), handing on to StbImageWriteSharp for the JPEG bytes.
using System.IO;
using StbImageWriteSharp;
using UnityEngine;

/// <summary>
/// Encodes a texture as a JPEG of the given quality (1-100). The pixels are taken when the encoder
/// is made (BitmapData copies them); doEncoding makes the bytes that GetBytes returns.
/// </summary>
public class JPGEncoder {
	private BitmapData image;
	private int quality;
	private ByteArray byteout;

	public JPGEncoder (Texture2D texture, int quality) {
		image = new BitmapData(texture);
		this.quality = quality;
	}

	public void doEncoding () {
		// Texture rows go bottom-up, JPEG rows top-down
		byte[] rgb = new byte[image.width * image.height * 3];
		int i = 0;
		for (int y = image.height - 1; y >= 0; y--) {
			for (int x = 0; x < image.width; x++) {
				Color c = image.getPixelColor(x, y);
				rgb[i++] = (byte)Mathf.RoundToInt(Mathf.Clamp01(c.r) * 255f);
				rgb[i++] = (byte)Mathf.RoundToInt(Mathf.Clamp01(c.g) * 255f);
				rgb[i++] = (byte)Mathf.RoundToInt(Mathf.Clamp01(c.b) * 255f);
			}
		}
		MemoryStream jpg = new MemoryStream();
		new ImageWriter().WriteJpg(rgb, image.width, image.height, ColorComponents.RedGreenBlue, jpg, quality);
		byteout = new ByteArray();
		foreach (byte b in jpg.ToArray()) {
			byteout.writeByte(b);
		}
	}

	public byte[] GetBytes () {
		if (byteout == null) {
			doEncoding();
		}
		return byteout.GetAllBytes();
	}
}

public static class JPGTools {

	/// <summary>
	/// A new texture of exactly width x height with the source stretched over it; bilinear
	/// filtering when bilinear is true, else the nearest source pixel.
	/// </summary>
	public static Texture2D TextureResize (Texture2D source, int width, int height, bool bilinear) {
		BitmapData src = new BitmapData(source);
		Texture2D result = new Texture2D(width, height, TextureFormat.RGB24, false);
		for (int y = 0; y < height; y++) {
			for (int x = 0; x < width; x++) {
				// Centre of the target pixel in source pixel coordinates
				float sx = (x + 0.5f) * src.width / width - 0.5f;
				float sy = (y + 0.5f) * src.height / height - 0.5f;
				Color c;
				if (bilinear) {
					int x0 = Mathf.FloorToInt(sx);
					int y0 = Mathf.FloorToInt(sy);
					float fx = sx - x0;
					float fy = sy - y0;
					Color bottom = Color.Lerp(src.getPixelColor(x0, y0), src.getPixelColor(x0 + 1, y0), fx);
					Color top = Color.Lerp(src.getPixelColor(x0, y0 + 1), src.getPixelColor(x0 + 1, y0 + 1), fx);
					c = Color.Lerp(bottom, top, fy);
				} else {
					c = src.getPixelColor(Mathf.RoundToInt(sx), Mathf.RoundToInt(sy));
				}
				result.SetPixel(x, y, c);
			}
		}
		result.Apply();
		return result;
	}
}
