/*
 * Stores an image as encoded RGB bytes plus an optional separate alpha channel, and rebuilds a
 * Texture2D from them on demand. Without alpha, the RGB bytes are decoded straight into an RGB24
 * texture. With alpha, the RGB is decoded into a temporary texture, its pixels get their alpha
 * from the raw or PNG alpha data, and the result is uploaded to an ARGB32 texture.
 */
using UnityEngine;

namespace DRARITEC.Unity
{
    public class CompactTexture : ScriptableObject
    {
        public enum AlphaCompression
        {
            None,
            Png,
            Zip
        }

        [SerializeField]
        private int _width;

        [SerializeField]
        private int _height;

        [SerializeField]
        private byte[] _rgbData;

        [SerializeField]
        private byte[] _alphaData;

        [SerializeField]
        private AlphaCompression _alphaCompression;

        /// <summary>
        /// Null and empty alpha data both mean no alpha.
        /// </summary>
        public bool HasAlpha
        {
            get
            {
                return _alphaData != null && _alphaData.Length > 0;
            }
        }

        public AlphaCompression AlphaCompressionType
        {
            get { return _alphaCompression; }
        }

        public int Width
        {
            get { return _width; }
        }

        public int Height
        {
            get { return _height; }
        }

        /// <summary>
        /// Counts bytes of stored encoded data, not of the decoded texture; _rgbData must be set.
        /// </summary>
        public int DataSize
        {
            get
            {
                return _rgbData.Length + (_alphaData == null ? 0 : _alphaData.Length);
            }
        }

        public Texture2D LoadTexture()
        {
            Texture2D texture;


            if (HasAlpha)
            {
                Texture2D rgb = new Texture2D(_width, _height, TextureFormat.RGB24, false);
                // LoadImage resizes the texture to the decoded image, so the pixel count comes
                // from the data rather than from _width and _height.
                if (!rgb.LoadImage(_rgbData))
                    Debug.LogError("Can't load texture data for '" + name + "'");

                Color32[] pixels = rgb.GetPixels32();
                // The temporary texture is destroyed once its pixels are copied out.
                DestroyImmediate(rgb);
                DecompressAlpha(pixels);

                texture = new Texture2D(_width, _height, TextureFormat.ARGB32, false);
                texture.SetPixels32(pixels);
                // Apply uploads the modified pixels; without it the ARGB32 texture would not show
                // them.
                texture.Apply();
            }
            else
            {
                texture = new Texture2D(_width, _height, TextureFormat.RGB24, false);
                if (!texture.LoadImage(_rgbData))
                    Debug.LogError("Can't load texture data for '" + name + "'");
            }

            return texture;
        }

        private void DecompressAlpha(Color32[] pixels)
        {
            switch (_alphaCompression)
            {
                case AlphaCompression.None:
                    DecompressAlphaNone(_width, _height, _alphaData, pixels);
                    break;
                case AlphaCompression.Png:
                    DecompressAlphaPng(_width, _height, _alphaData, pixels);
                    break;
                // Zip lands here: the error is logged and the pixels keep the alpha from the RGB
                // decode.
                default:
                    Debug.LogError("Unsupported alpha compression type " + _alphaCompression);
                    break;
            }
        }

        /// <summary>
        /// Expects one alpha byte per pixel in GetPixels32 order, bottom row first. A 256x128 image
        /// needs at least 32768 bytes.
        /// </summary>
        private static void DecompressAlphaNone(int width, int height, byte[] alpha, Color32[] pixels)
        {
            for (var i = 0; i < pixels.Length; i++)
            {
                pixels[i].a = alpha[i];
            }
        }

        private static void DecompressAlphaPng(int width, int height, byte[] compressed, Color32[] pixels)
        {
            Texture2D png = new Texture2D(width, height, TextureFormat.Alpha8, false);
            if (!png.LoadImage(compressed))
                Debug.LogError("Can't load alpha channel");

            Color32[] alpha = png.GetPixels32();

            DestroyImmediate(png);

            for (var i = 0; i < pixels.Length; i++)
            {
                pixels[i].a = alpha[i].a;
            }
        }
    }
}
