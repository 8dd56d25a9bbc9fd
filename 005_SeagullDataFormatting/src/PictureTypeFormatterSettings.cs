/*
 * Holds picture output options as plain get/set properties with no checks or behaviour of their
 * own, so any value given to a setter is stored as it is. The starting values are JPEG at quality
 * 80, a 100 by 100 size and 50 percent of the original size.
 */
namespace Seagull.Data.Formatting
{
	public class PictureTypeFormatterSettings
	{

		#region Constructor

		public PictureTypeFormatterSettings()
		{
		}

		#endregion

		#region Private Member Variables
		private PictureFormatType _pictureFormat = PictureFormatType.JPEG;
		/// <summary>
		/// Enum fields without an initializer start at the enum value 0, since the empty
		/// constructor sets nothing.
		/// </summary>
		private PictureColorsType _pictureColors;
		private PictureDitheringType _pictureDithering;
		private uint _pictureJPEGQuality = 80;
		private PictureSizingType _pictureSizing;
		private FitToRectangleType _pictureFitToRectangle;
		private uint _width = 100;
		private uint _height = 100;
		private uint _picturePercentageOfOriginalSize = 50;


		#endregion

		#region Public Properties
		public PictureFormatType PictureFormat
		{
			get { return _pictureFormat; }
			set { _pictureFormat = value; }
		}

		public PictureColorsType PictureColors
		{
			get { return _pictureColors; }
			set { _pictureColors = value; }
		}

		public PictureDitheringType PictureDithering
		{
			get { return _pictureDithering; }
			set { _pictureDithering = value; }
		}

		public uint PictureJPEGQuality
		{
			get { return _pictureJPEGQuality; }
			set { _pictureJPEGQuality = value; }
		}

		public PictureSizingType PictureSizing
		{
			get { return _pictureSizing; }
			set { _pictureSizing = value; }
		}

		public FitToRectangleType PictureFitToRectangle
		{
			get { return _pictureFitToRectangle; }
			set { _pictureFitToRectangle = value; }
		}

		public uint Width
		{
			get { return _width; }
			set { _width = value; }
		}

		public uint Height
		{
			get { return _height; }
			set { _height = value; }
		}

		public uint PicturePercentageOfOriginalSize
		{
			get { return _picturePercentageOfOriginalSize; }
			set { _picturePercentageOfOriginalSize = value; }
		}
		#endregion
	}
}
