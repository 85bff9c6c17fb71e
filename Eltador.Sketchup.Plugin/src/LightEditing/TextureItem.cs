using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Eltador.Sketchup.Plugin.Export;

namespace LightEditing
{
	/// <summary>
	/// Binds texture data to a specific SketchupTextureSlot.
	/// </summary>
	public class TextureItem : ViewModelBase
	{
		/// <summary>
		/// Gets the slot the viewmodel is bound to.
		/// </summary>
		public SketchupTextureSlot Slot { get; }

		public IValueHolder<bool> IsEnabled { get; }
		public IValueHolder<double> Brightness { get; }
		public IValueHolder<bool> IsInverted { get; }
		public IValueHolder<bool> UseExplicitTransformation { get; }

		public ICommand AddTextureCommand { get; }
		public ICommand DeleteTextureCommand { get; }

		private string _mTitle;

		public string Title
		{
			get { return _mTitle; }
			private set
			{
				SetProperty(ref _mTitle, value, StringTable.GetString2(4530));
			}
		}

		private BitmapSource _mOriginalImage;
		public BitmapSource OriginalImage
		{
			get { return _mOriginalImage; }
			set
			{
				if (!SetProperty(ref _mOriginalImage, value, StringTable.GetString2(4541)))
					return;

				UpdateImages();
				// A slot counts as enabled exactly while it holds an image.
				IsEnabled.SerializedValue = OriginalImage != null;
			}
		}

		private BitmapSource _mProcessedImage;
		public BitmapSource ProcessedImage
		{
			get { return _mProcessedImage; }
			private set
			{
				SetProperty(ref _mProcessedImage, value, StringTable.GetString2(4568));
			}
		}

		private BitmapSource _mBlendedImage;
		public BitmapSource MixedImage
		{
			get { return _mBlendedImage; }
			private set
			{
				SetProperty(ref _mBlendedImage, value, StringTable.GetString2(4597));
			}
		}

		private SketchupTextureSource _mSource;
		public SketchupTextureSource Source
		{
			get { return _mSource; }
			set
			{
				SetProperty(ref _mSource, value, StringTable.GetString2(4129));
			}
		}

		private string _mFilepath;
		public string Filepath
		{
			get { return _mFilepath; }
			set
			{
				SetProperty(ref _mFilepath, value, StringTable.GetString2(4044));
			}
		}

		private double _mWidth;

		public double Width
		{
			get { return _mWidth; }
			set
			{
				SetProperty(ref _mWidth, value, StringTable.GetString2(4142));
			}
		}

		private double _mHeight;

		public double Height
		{
			get { return _mHeight; }
			set
			{
				SetProperty(ref _mHeight, value, StringTable.GetString2(4153));
			}
		}

		private bool _mUseAlbedoAllowed;

		public bool UseAlbedoAllowed
		{
			get { return _mUseAlbedoAllowed; }
			set { SetProperty(ref _mUseAlbedoAllowed, value, StringTable.GetString2(4618)); }
		}

		private readonly MaterialEditorViewModel _mModel;
		private readonly Logger2 _mApi;
		private readonly IFileCopier _mAssetDialogs;
		private readonly TextureImageLoader _mImageLoader;

		/// <summary>
		/// Creates a new texture view model, binds it to a given SketchupTextureSlot within a texture set.
		/// </summary>
		/// <param name="api">Shows dialogs and messages to the user.</param>
		/// <param name="slot">The slot this view model is bound to.</param>
		/// <param name="model">The model this view model operates on.</param>
		/// <param name="assetDialogs">Detects and extracts the alpha channel of images.</param>
		/// <param name="imageLoader">Loads the images for the texture slots.</param>
		public TextureItem(
			Logger2 api,
			SketchupTextureSlot slot,
			MaterialEditorViewModel model,
			IFileCopier assetDialogs,
			TextureImageLoader imageLoader)
		{
			_mApi = api;
			_mModel = model;
			_mAssetDialogs = assetDialogs;
			_mImageLoader = imageLoader;

			Slot = slot;
			IsEnabled = new BoundParameterValue<bool>(model);
			Brightness = new BoundParameterValue<double>(model);
			IsInverted = new BoundParameterValue<bool>(model);
			UseExplicitTransformation = new BoundParameterValue<bool>(model);

			Title = SlotToTitle();

			// update the title if the transparency setting changes
			if (Slot == SketchupTextureSlot.MASK)
			{
				_mModel.HasTransparency.PropertyChanged += UpdateTitlePropertyChangedEventHandler;
			}

			// update the image whenever the brightness / invert changes
			Brightness.PropertyChanged += UpdateImage_PropertyChanged;
			IsInverted.PropertyChanged += UpdateImage_PropertyChanged_1;

			AddTextureCommand = new RelayCommand(AddTextureCallback, true);
			DeleteTextureCommand = new RelayCommand(DeleteTexture, true);

			// Bump and roughness re-evaluate UseAlbedoAllowed whenever either this slot or the
			// diffuse slot is enabled or disabled.
			if ((Slot == SketchupTextureSlot.BUMP || Slot == SketchupTextureSlot.ROUGHNESS))
			{
				var diffuse = _mModel.DiffuseTexture;
				diffuse.IsEnabled.PropertyChanged += (sender, e) => CheckAlbedoAllowance(diffuse);
				IsEnabled.PropertyChanged += (sender, e) => CheckAlbedoAllowance(diffuse);
				CheckAlbedoAllowance(diffuse);
			}
		}

		/// <summary>
		/// Tells the model that this texture slot was selected.
		/// </summary>
		public void NotifySlotChanged()
		{
			_mModel.RaiseTextureSlotSelected(Slot);
		}

		/// <summary>
		/// Loads the given image and file path into this slot and resets brightness, inversion and transformation.
		/// </summary>
		private void CopyFrom(BitmapSource image, string filepath)
		{
			// OriginalImage is cleared first so the later assignment always counts as a change.
			// That way UpdateImages runs and IsEnabled is refreshed even when the same image
			// instance is loaded again.
			OriginalImage = null;
			Filepath = filepath;
			Source = SketchupTextureSource.TEXTURE_PATH_ABSOLUTE;
			// Brightness is stored as a percentage, and UpdateImages divides it by 100. The value
			// 100 therefore means unchanged.
			Brightness.ActiveValue = 100;
			IsInverted.ActiveValue = false;
			// The image is assigned only after brightness and inversion have been reset. Setting
			// it earlier would run UpdateImages with the old options, and the reset would then
			// trigger it again.
			OriginalImage = image;
			UseExplicitTransformation.ActiveValue = false;
		}

		/// <summary>
		/// Returns the filename and directory of the currently loaded image.
		/// Returns string.Empty if no image is loaded or the path cannot be split.
		/// </summary>
		private void GetImageFileNameAndDirectory(out string directory, out string filename)
		{
			filename = string.Empty;
			directory = string.Empty;

			// Both outputs stay empty when there is no path, when the slot is disabled, or when
			// the path cannot be split. In those cases the dialog opens with no preset.
			if (!string.IsNullOrEmpty(Filepath))
			{
				if (IsEnabled.ActiveValue)
				{
					try
					{
						directory = Path.GetDirectoryName(Filepath);
						filename = Path.GetFileName(Filepath);
					}
					catch
					{
					}
				}
			}
		}

		/// <summary>
		/// If this is the enabled albedo slot, returns the enabled MASK, BUMP and ROUGHNESS slots, in that order,
		/// that use the same source and file path.
		/// </summary>
		public IEnumerable<TextureItem> EnumerateLinkedTextures()
		{
			if (Slot == SketchupTextureSlot.ALBEDO && IsEnabled.ActiveValue)
			{
				foreach (var slot in new[]
				{
					_mModel.MaskTexture,
					_mModel.BumpTexture,
					_mModel.RoughnessTexture,
				})
				{
					if (slot.IsEnabled.ActiveValue && slot.Source == Source && slot.Filepath == Filepath)
						yield return slot;
				}
			}
		}

		/// <summary>
		/// Implements ICommand in order to bind as a passive UI command.
		/// Lets the user browse for a new file of the given SketchupTexture slot,
		/// does error handling and updates all dependent properties accordingly
		/// of the view model.
		/// </summary>
		private void AddTextureCallback()
		{
			GetImageFileNameAndDirectory(out string currentDir, out string currentFilename);
			var filepath = _mApi.TexturePathDialog(StringTable.GetString2(4651), currentFilename, currentDir);

			if (!string.IsNullOrEmpty(filepath))
			{
				// The linked slots are captured before CopyFrom changes this slot's path.
				// EnumerateLinkedTextures compares against the current Filepath, so calling it
				// afterwards would find the new file instead.
				var slots = EnumerateLinkedTextures().ToList();

				BitmapSource img;
				try
				{
					img = _mImageLoader.LoadImageOrDefault(filepath, Slot);
				}
				catch (NotSupportedException)
				{
					_mApi.UserText(StringTable.GetString2(4764), StringTable.GetString2(4805));
					return;
				}

				bool extractAlpha;
				if (SketchupTextureSlot.ALBEDO == Slot && _mAssetDialogs.HasAlpha(img))
				{
					extractAlpha = _mApi.UserTextYesNo(StringTable.GetString2(4916), StringTable.GetString2(4943));
				}
				else
				{
					extractAlpha = false;
				}

				// Set the models
				CopyFrom(img, filepath);
				// The size is read from the model after CopyFrom, and the linked slots below take
				// the same width and height.
				_mModel.GetTextureSize(out double width, out double height);
				Width = width;
				Height = height;
				if (extractAlpha)
				{
					var model = _mModel.MaskTexture;
					model.CopyFrom(_mAssetDialogs.ExtractAlphaChannel(img), filepath);
					model.Width = Width;
					model.Height = Height;
				}
				else if (slots.Contains(_mModel.MaskTexture))
				{
					// If the mask shared the old albedo file and no alpha is extracted this time,
					// the mask is cleared rather than keeping a stale link.
					_mModel.MaskTexture.DeleteTexture();
				}

				// The mask is removed from the list here because it was either filled from the
				// alpha channel or deleted above. It must not also receive the grayscale copy.
				slots.Remove(_mModel.MaskTexture);
				foreach (var slot in slots)
				{
					// The linked bump and roughness slots receive a Gray8 copy of the new image
					// under the same file path, so they stay linked to the albedo.
					var bw = new FormatConvertedBitmap(img, System.Windows.Media.PixelFormats.Gray8, null, 0);
					slot.CopyFrom(bw, filepath);
					slot.Width = Width;
					slot.Height = Height;
				}
			}
		}

		/// <summary>
		/// Implements ICommand in order to bind as a passive UI command.
		/// </summary>
		private void DeleteTexture()
		{
			// Linked slots are gathered before the path is cleared. Afterwards nothing would
			// match, because EnumerateLinkedTextures only yields results for an enabled albedo
			// slot with a matching path.
			var slots = EnumerateLinkedTextures().ToList();

			OriginalImage = null;
			Filepath = null;
			Source = SketchupTextureSource.TEXTURE_PATH_ABSOLUTE;

			foreach (var slot in slots)
			{
				slot.DeleteTexture();
			}
		}

		/// <summary>
		/// Copies the diffuse image as B&W image, its filepath and source to this model.
		/// </summary>
		public void CopyFromDiffuse()
		{
			var diffuse = _mModel.DiffuseTexture;
			// This requires the diffuse slot to hold an image. The shown code only allows it
			// through UseAlbedoAllowed, which needs the diffuse slot to be enabled.
			var img = new FormatConvertedBitmap(diffuse.OriginalImage, System.Windows.Media.PixelFormats.Gray8, null, 0);
			CopyFrom(img, diffuse.Filepath);
			// Source is set after CopyFrom because CopyFrom always forces an absolute path source.
			// Keeping the diffuse source here lets the slot still match in
			// EnumerateLinkedTextures.
			Source = diffuse.Source;
		}

		/// <summary>
		/// Generates the title of this texture slot.
		/// </summary>
		private string SlotToTitle()
		{
			switch (Slot)
			{
				case SketchupTextureSlot.ALBEDO:
					return StringTable.GetString2(5081);

				case SketchupTextureSlot.MASK:
					if (!_mModel.HasTransparency.ActiveValue)
						return StringTable.GetString2(5094);

					return StringTable.GetString2(5103);

				case SketchupTextureSlot.BUMP:
					return StringTable.GetString2(5128);

				case SketchupTextureSlot.ROUGHNESS:
					return StringTable.GetString2(5137);

				default:
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Updates the processed image.
		/// </summary>
		private void UpdateImages()
		{
			// Brightness is a percentage, so dividing by 100 turns a value of 100 into the factor
			// 1.0.
			ProcessedImage = Apply(OriginalImage, Brightness.ActiveValue / 100, IsInverted.ActiveValue);
			MixedImage = BlendMasks(OriginalImage, ProcessedImage);
		}

		/// <summary>
		/// Applies the brightness and inversion options.
		/// </summary>
		/// <param name="image"></param>
		/// <param name="brightness"></param>
		/// <param name="inverted"></param>
		private static BitmapSource Apply(BitmapSource image, double brightness, bool inverted)
		{
			if (image == null)
				return null;

			if (image.Format != System.Windows.Media.PixelFormats.Bgra32)
				image = new FormatConvertedBitmap(image, System.Windows.Media.PixelFormats.Bgra32, null, 0);

			// When brightness is 100% and inversion is off, the converted image is returned
			// unchanged, so the per-pixel loop only runs when it would alter something. The small
			// tolerance keeps a value such as 99.999/100 from taking the slow path.
			if (brightness > 0.9999 && !inverted)
				return image;

			// following colors are in BGRA order,
			// brightess / invert should just affect brightness of the first 3 bytes!
			var w = image.PixelWidth;
			var h = image.PixelHeight;
			uint[] pixels = new uint[w * h];

			// Stride is 4 bytes per pixel because the image was converted to Bgra32 above, and
			// each pixel fits exactly one uint.
			var stride = 4 * w;
			image.CopyPixels(pixels, stride, 0);

			for (int i = 0; i < pixels.Length; i++)
			{
				var buffer = BitConverter.GetBytes(pixels[i]);
				// Only j = 0..2 (blue, green, red in little-endian Bgra32) are touched. The alpha
				// byte at index 3 keeps its value.
				for (int j = 0; j < 3; j++)
				{
					var value = buffer[j];

					// update the brightness
					value = (byte)(value * brightness);

					// update the inversion
					if (inverted)
						value = (byte)(255 - value);

					buffer[j] = value;
				}
				pixels[i] = BitConverter.ToUInt32(buffer, 0);
			}

			var processed = new WriteableBitmap(w, h, image.DpiX, image.DpiY, System.Windows.Media.PixelFormats.Bgra32, null);
			processed.WritePixels(new Int32Rect(0, 0, w, h), pixels, stride, 0);
			return processed;
		}

		/// <summary>
		/// Combines both images along the diagonal: the original image in the upper left part,
		/// the processed image in the lower right part.
		/// </summary>
		private static BitmapSource BlendMasks(BitmapSource orig, BitmapSource image)
		{
			if (orig == null)
				return null;

			if (orig.Format != System.Windows.Media.PixelFormats.Bgra32)
				orig = new FormatConvertedBitmap(orig, System.Windows.Media.PixelFormats.Bgra32, null, 0);

			var w = orig.PixelWidth;
			var h = orig.PixelHeight;
			uint[] pixelsA = new uint[w * h];
			uint[] pixelsB = new uint[w * h];

			var stride = 4 * w;
			orig.CopyPixels(pixelsA, stride, 0);
			// This assumes the processed image is Bgra32 with the same pixel size as orig, which
			// holds because Apply always returns a Bgra32 image built from the same source.
			image.CopyPixels(pixelsB, stride, 0);

			for (int i = 0; i < pixelsA.Length; i++)
			{
				int x;
				var y = Math.DivRem(i, w, out x);

				// Pixel (x, y) takes the processed colour when (y+0.5)/h + (x+0.5)/w > 1, i.e. its
				// centre lies below the anti-diagonal from top right to bottom left. The +0.5
				// tests pixel centres, so for w = h = 4 pixel (0,3) stays original while (1,3)
				// switches.
				if ((y + 0.5) * w + (x + 0.5) * h > w * h)
					pixelsA[i] = pixelsB[i];
			}

			var blended = new WriteableBitmap(w, h, orig.DpiX, orig.DpiY, System.Windows.Media.PixelFormats.Bgra32, null);
			blended.WritePixels(new Int32Rect(0, 0, w, h), pixelsA, stride, 0);
			return blended;
		}

		/// <summary>
		/// Updates the title when the transparency setting changes.
		/// </summary>
		private void UpdateTitlePropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
		{
			Title = SlotToTitle();
		}

		/// <summary>
		/// Updates the images when the brightness property is changed.
		/// </summary>
		private void UpdateImage_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			UpdateImages();
		}

		/// <summary>
		/// Updates the images when the inverted property is changed.
		/// </summary>
		private void UpdateImage_PropertyChanged_1(object sender, PropertyChangedEventArgs e)
		{
			UpdateImages();
		}

		/// <summary>
		/// Allows using the diffuse image only if this slot is disabled and the diffuse slot is enabled.
		/// </summary>
		private void CheckAlbedoAllowance(TextureItem diffuse)
		{
			UseAlbedoAllowed = !IsEnabled.ActiveValue && diffuse.IsEnabled.ActiveValue;
		}
	}
}
