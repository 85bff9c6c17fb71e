/*
 * Upgrades stored settings XML through numbered migration steps. _updater maps each version number
 * to a step that rewrites the XDocument in place. ConvertToDeserializableState guesses the stored
 * version and runs every later step in ascending order up to CurrentVersion, then saves the result
 * again. ConvertToSerializableState stamps the root with CurrentVersion, so a later load runs no
 * steps. Steps depend on earlier ones: for example, step 2 creates RenderQuality, which step 4
 * rewrites, and step 6 creates ChromaticAberration, which step 11 rescales.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Eltador.EltadorSettings.Legacy
{
  /// <summary>
  /// Converts settings mostly in the dev version to the current state.
  /// </summary>
  public class SettingsConverter : ISettingsConverter
  {
    /// <summary>
    /// Key k is the step that turns a version k-1 document into version k. Keys must run without
    /// gaps from 1 to CurrentVersion, because the loop looks up each one with the indexer.
    /// </summary>
    private readonly Dictionary<int, Action<XDocument>> _updater = new Dictionary<int, Action<XDocument>>();

    /// <summary>
    ///   Initializes a new <see cref="SettingsConverter" />.
    /// </summary>
    public SettingsConverter()
    {
      _updater[1] = ConvertFrom1_6;
      _updater[2] = ConvertRestmodeToQuality;
      _updater[3] = SplitPapermodelMode;
      _updater[4] = RenameRenderQualityLowToDraft;
      _updater[5] = ConvertStereoModeToEnum;
      _updater[6] = AberrationCheckboxToSlider;
      _updater[7] = MotionblurCheckboxToSlider;
      _updater[8] = HorizonPlateRotation;
      _updater[9] = RenderingStyleEnum;
      _updater[10] = ScreenshotResolution;
      _updater[11] = ChromaticAberrationAndPanoramaResolution;
    }

    /// <summary>
    /// This must equal the highest key in _updater, so adding a step means adding a key and raising
    /// this value.
    /// </summary>
    private int CurrentVersion
    {
      get { return 11; }
    }

    /// <summary>
    ///   Converting settings to a current state.
    /// </summary>
    /// <param name="content">preverted content to convert.</param>
    /// <returns>converted content.</returns>
    public byte[] ConvertToDeserializableState(byte[] content)
    {
      using (MemoryStream stream = new MemoryStream(content))
      {
        XDocument doc = XDocument.Load(stream);
        // For example, a stored Version of 9 runs steps 10 and 11 only. A guessed 0 runs all
        // eleven steps, and a Version above 11 runs none.
        int guessedVersion = GuessVersion(doc);

        for (int ver = guessedVersion + 1; ver <= CurrentVersion; ver++)
        {
          _updater[ver](doc);
        }

        using (MemoryStream outStream = new MemoryStream())
        {
          doc.Save(outStream);
          return outStream.ToArray();
        }
      }
    }

    /// <summary>
    ///   Converting settings to a serializable state.
    /// </summary>
    /// <param name="content">serializable content to convert.</param>
    /// <returns>converted content.</returns>
    public byte[] ConvertToSerializableState(byte[] content)
    {
      using (MemoryStream stream = new MemoryStream(content))
      {
        XDocument doc = XDocument.Load(stream);
        // Without this attribute the next load would guess version 0 or 1 and run the migrations
        // again on data that is already current.
        doc.Root.SetAttributeValue("Version", CurrentVersion);
        using (MemoryStream outStream = new MemoryStream())
        {
          doc.Save(outStream);
          return outStream.ToArray();
        }
      }
    }

    private int GuessVersion(XDocument doc)
    {
      if (doc.Root.Attribute("Version") == null)
      {
        // V1 Settings have a CameraLiveUpdate value.
        if (doc.Root.Descendants("CameraLiveUpdate").Any())
        {
          // These files are treated as version 1, so step 1 is skipped; that step is what creates
          // CameraLiveUpdate.
          return 1;
        }

        return 0; // 0 CameraLiveUpdate.
      }

      // int.Parse throws FormatException if the attribute is not a number.
      return int.Parse(doc.Root.Attribute("Version").Value);
    }

    /// <summary>
    /// Step 1. Each helper uses Single, so the document must contain exactly one StereoMode,
    /// CameraUpdateMode, PlayerHeight and EnableHmd element. Otherwise InvalidOperationException
    /// aborts the whole conversion.
    /// </summary>
    private void ConvertFrom1_6(XDocument doc)
    {
      Convert1_6StereoModeToBoolean(doc);
      ConvertCameraUpdateModeToBoolean(doc);
      RenamePlayerHeight(doc);
      RenameHmd(doc);
    }

    private void RenameHmd(XDocument doc)
    {
      var hmd = doc.Root.Descendants("EnableHmd").Single();

      hmd.Name = "EnableHMD";
    }

    private void RenamePlayerHeight(XDocument doc)
    {
      var height = doc.Root.Descendants("PlayerHeight").Single();

      height.Name = "SpectatorHeight";
    }

    private void ConvertCameraUpdateModeToBoolean(XDocument doc)
    {
      var cameraMode = doc.Root.Descendants("CameraUpdateMode").Single();

      cameraMode.Name = "CameraLiveUpdate";

      // OFF becomes false, and ON or LIVE becomes true. Any other text throws XmlException.
      switch (cameraMode.Value)
      {
        case "OFF":   cameraMode.Value = "false"; break;
        case "ON":
        case "LIVE":
          cameraMode.Value = "true";
          break;
        default:      throw new XmlException("invalid settings");
      }
    }

    private void Convert1_6StereoModeToBoolean(XDocument doc)
    {
      var stereoMode = doc.Root.Descendants("StereoMode").Single();

      // This makes StereoMode a boolean text, which step 5 later reads with bool.Parse and turns
      // into an enum name.
      switch (stereoMode.Value)
      {
        case "Off":
          stereoMode.Value = "false";
          break;
        case "SideBySide":
        case "PostSideBySide":
          stereoMode.Value = "true";
          break;
        default:
          throw new XmlException("invalid settings");
      }
    }

    private void ConvertRestmodeToQuality(XDocument doc)
    {
      var restmode = doc.Root.Descendants("RestmodeConvergenceFrames").Single();
      int convergenceFrames = int.Parse(restmode.Value);

      BasicTypes.RenderQuality quality = BasicTypes.RenderQuality.MEDIUM;
      // For example, frames ≤ 10 give DRAFT, 11–50 give MEDIUM, 51–99 give HIGH and ≥ 100 give
      // ULTRA.
      if (convergenceFrames <= 10)
      {
        quality = BasicTypes.RenderQuality.DRAFT;
      }
      else if (convergenceFrames >= 100)
      {
        quality = BasicTypes.RenderQuality.ULTRA;
      }
      else if (convergenceFrames > 50)
      {
        quality = BasicTypes.RenderQuality.HIGH;
      }

      restmode.Name = "RenderQuality";
      // The enum name text is written, such as "DRAFT", not its number.
      restmode.Value = quality.ToString();
    }

    private void ConvertStereoModeToEnum(XDocument doc)
    {
      XElement stereoBool = doc.Root.Descendants("StereoMode").SingleOrDefault();

      if (stereoBool != null)
      {
        BasicTypes.StereoMode mode = BasicTypes.StereoMode.NONE;

        // true becomes DUAL_RENDERING_FULL_WIDTH and false becomes NONE. Text that is not a
        // boolean throws FormatException.
        if (bool.Parse(stereoBool.Value))
        {
          mode = BasicTypes.StereoMode.DUAL_RENDERING_FULL_WIDTH;
        }

        stereoBool.Value = mode.ToString();
      }
    }

    private void SplitPapermodelMode(XDocument doc)
    {
      var papermodeElement = doc.Root.Descendants("PapermodelModeEnabled").Single();
      bool papermodeActive = bool.Parse(papermodeElement.Value);

      var papermodeThickness = doc.Root.Descendants("PaperModelThickness").Single();
      papermodeThickness.Name = "OutlineThickness";

      // A disabled paper model mode turns the outline off with thickness 0, while an enabled one
      // keeps its old thickness. PapermodelModeEnabled itself stays until step 9 reads and removes
      // it.
      if (!papermodeActive)
      {
        papermodeThickness.Value = "0";
      }
    }

    private void RenameRenderQualityLowToDraft(XDocument doc)
    {
      XElement quality = doc.Root.Descendants("RenderQuality").SingleOrDefault();
      
      // Only the exact text "LOW" is replaced; other values pass through unchanged.
      if (quality != null && quality.Value == "LOW")
      {
        quality.Value = "DRAFT";
      }
    }

    private void AberrationCheckboxToSlider(XDocument doc)
    {
      var aberration = doc.Root.Descendants("EnableChromaticAberration").SingleOrDefault();

      if (aberration != null)
      {
        aberration.Name = "ChromaticAberration";
        // The checkbox becomes a slider value: true gives 0.3 and false gives 0.0. Step 11 later
        // multiplies this by 100, giving 30 or 0.
        aberration.Value = bool.Parse(aberration.Value) ? "0.3" : "0.0";
      }
    }

    private void MotionblurCheckboxToSlider(XDocument doc)
    {
      var motionBlur = doc.Root.Descendants("MotionBlur").SingleOrDefault();
      if (motionBlur != null)
      {
        motionBlur.Name = "MotionBlur";
        // The boolean becomes a slider value: true gives 100.0 and false gives 0.0.
        motionBlur.Value = bool.Parse(motionBlur.Value) ? "100.0" : "0.0";
      }
    }

    private void HorizonPlateRotation(XDocument doc)
    {
      var horizonPlateRotation = doc.Root.Descendants("HorizonPlateRotation").SingleOrDefault();
      if (horizonPlateRotation != null)
      {
        float _ = XmlConvert.ToSingle(horizonPlateRotation.Value);
        // XmlConvert parses and writes culture-independently. For example, 50 becomes 180.
        horizonPlateRotation.Value = XmlConvert.ToString(_ * 3.6f);
      }
    }

    private void RenderingStyleEnum(XDocument doc)
    {
      var root = doc.Root;
      // GetRenderingStyle runs before the Add and removes the three old flag elements. The new
      // element therefore replaces them.
      var newElement = new XElement("RenderingStyle") { Value = GetRenderingStyle() };
      root.Add(newElement);

      string GetRenderingStyle()
      {
        XElement xluminance = root.Descendants("LuminanceView").SingleOrDefault();
        XElement xpolystyrol = root.Descendants("PolystyrolMode").SingleOrDefault();
        XElement xpapermode = root.Descendants("PapermodelModeEnabled").SingleOrDefault();

        try
        {
          // The checks go in priority order: light view, then polystyrol, then paper model, with
          // NONE if no flag is set. XmlConvert.ToBoolean throws FormatException on text it does
          // not accept, and the finally block still removes the old elements.
          if (xluminance != null && XmlConvert.ToBoolean(xluminance.Value)) return "LIGHT_VIEW";
          else if (xpolystyrol != null && XmlConvert.ToBoolean(xpolystyrol.Value)) return "POLYSTYROL";
          else if (xpapermode != null && XmlConvert.ToBoolean(xpapermode.Value)) return "WHITE";
          return "NONE";
        }
        finally
        {
          xluminance?.Remove();
          xpolystyrol?.Remove();
          xpapermode?.Remove();
        }
      }
    }

    private void ScreenshotResolution(XDocument doc)
    {
      var xscreenshotResolution = doc.Root.Descendants("ScreenshotResolution").SingleOrDefault();
      var xscreenshotResolutionX = doc.Root.Descendants("ScreenshotResolutionX").SingleOrDefault();
      var xscreenshotResolutionY = doc.Root.Descendants("ScreenshotResolutionY").SingleOrDefault();
      // Without a ScreenshotResolution element the step does nothing, even if the X/Y elements
      // exist.
      if (xscreenshotResolution == null) return;

      switch (xscreenshotResolution.Value)
      {
        case "_720P":
          xscreenshotResolution.Value = "HD";
          break;

        case "_1080P":
          xscreenshotResolution.Value = "FULL_HD";
          break;

        // 4K becomes CUSTOM with 3840×2160, but the size is written only if both X and Y elements
        // exist. Values not listed in this switch are left unchanged.
        case "_4K":
          {
            xscreenshotResolution.Value = "CUSTOM";

            if (xscreenshotResolutionX != null && xscreenshotResolutionY != null)
            {
              xscreenshotResolutionX.Value = "3840";
              xscreenshotResolutionY.Value = "2160";
            }
          }
          break;
      }
    }

    private void ChromaticAberrationAndPanoramaResolution(XDocument doc)
    {
      var xchromaticAberration = doc.Root.Descendants("ChromaticAberration").SingleOrDefault();
      if (xchromaticAberration != null)
      {
        float f = XmlConvert.ToSingle(xchromaticAberration.Value);
        // For example, 0.3 from step 6 becomes 30.
        xchromaticAberration.Value = XmlConvert.ToString(f * 100.0f);
      }

      var xpanoramaResolution = doc.Root.Descendants("PanoramaResolution").SingleOrDefault();
      // _1024 is moved up to _2048, the smallest value PanoramaResolutionConverter handles. Any
      // other value is kept.
      if (xpanoramaResolution != null && xpanoramaResolution.Value == "_1024")
      {
        xpanoramaResolution.Value = "_2048";
      }
    }
  }
}
