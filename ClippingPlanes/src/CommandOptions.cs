/*
 * Six option types, each binding a choice type to ToolCommand<T> together with a shared
 * ExportContext. Each constructor hands the choice and context to the base unchanged and adds no
 * state of its own, so all behaviour lives in ToolCommand<T>. The only thing each type adds is the
 * name it reports, which is fetched from Strings by its own numeric key rather than written as a
 * literal.
 */
using Eltador.RendererApi;
using GlmSharp;
using Rhino;
using Rhino.DocObjects.Custom;
using Rhino.Geometry;
using Rhino.UI;

namespace ClippingPlanes
{
    /// <summary>
    /// Adds nothing beyond the name; the page-size choice and context are held and used by
    /// ToolCommand&lt;PageSizeChoice&gt;.
    /// </summary>
    public class PageSizeOption : ToolCommand<PageSizeChoice>
    {

        #region Constructor
        public PageSizeOption(PageSizeChoice choice, ExportContext context) :   
            base(choice, context)
        {

        }
        #endregion

        public override string EnglishName
        {
            // Each option reads a different Strings key, so two options sharing one key would
            // report the same name.
            get { return Strings.Get(4156); }
        }
    }

    public class ViewModeOption : ToolCommand<ViewModeChoice>
    {
        #region Constructor
        public ViewModeOption(ViewModeChoice choice, ExportContext context) :
            base(choice, context)
        {

        }
        #endregion
        public override string EnglishName
        {
            get { return Strings.Get(4213); }
        }
    }

    /// <summary>
    /// The shape is the same as the other options; only the choice type and the Strings key differ.
    /// </summary>
    public class ExportFormatOption : ToolCommand<ExportFormatChoice>
    {
        #region Constructor
        public ExportFormatOption(ExportFormatChoice choice, ExportContext context) :
            base(choice, context)
        {

        }
        #endregion
        public override string EnglishName
        {
            get { return Strings.Get(4276); }
        }
    }

    public class LayerOption : ToolCommand<LayerChoice>
    {
        #region Constructor
        public LayerOption(LayerChoice choice, ExportContext context) :
            base(choice, context)
        {

        }
        #endregion
        public override string EnglishName
        {
            get { return Strings.Get(4321); }
        }
    }

    public class UnitOption : ToolCommand<UnitChoice>
    {
        #region Constructor
        public UnitOption(UnitChoice choice, ExportContext context) :
            base(choice, context)
        {

        }
        #endregion
        public override string EnglishName
        {
            get { return Strings.Get(4372); }
        }
    }

    public class ScaleOption : ToolCommand<ScaleChoice>
    {
        #region Constructor
        public ScaleOption(ScaleChoice choice, ExportContext context) :
            base(choice, context)
        {

        }
        #endregion
        public override string EnglishName
        {
            get { return Strings.Get(4427); }
        }
    }
}
