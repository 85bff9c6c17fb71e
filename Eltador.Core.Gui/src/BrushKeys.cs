/*
 * Enumerates the GUI's named brush slots: base surface and text colours, debug, disabled and
 * headline colours, four feedback colours, and highlight colours for primary, secondary and
 * tertiary tiers and for input, list, link and tab elements, in normal, hover, action, focus,
 * selection, feedback and disabled states.
 */
namespace Eltador.Core.Gui {
	/// <summary>
	/// No member sets a value, so DebugBackground is zero and each later member is one more than
	/// the one above it. Inserting, removing or moving a member renumbers every member below it,
	/// which matters to any code that stores or casts these keys as numbers.
	/// </summary>
	public enum BrushKeys {
		DebugBackground,

		PrimaryBackground,
		SecondaryBackground,
		TertiaryBackground,

		PrimaryForeground,
		SecondaryForeground,

		DisabledBackground,
		DisabledSecondaryBackground,
		DisabledTertiaryBackgroundActive,

		DisabledForeground,
		DisabledTertiaryForegroundActive,

		HeadlineForeground,

		NegativeFeedback,
		NonCriticalFeedback,
		PositiveFeedback,
		WarningFeedback,

		/// <summary>
		/// From here to DisabledTertiaryHighlightBorder, each group lists primary, secondary and
		/// tertiary in that order. There is one group for each part (background, foreground,
		/// border) and each state (plain, hover, action, disabled).
		/// </summary>
		PrimaryHighlightBackground,
		SecondaryHighlightBackground,
		TertiaryHighlightBackground,
		PrimaryHighlightBackgroundGradient,

		PrimaryHighlightForeground,
		SecondaryHighlightForeground,
		TertiaryHighlightForeground,

		PrimaryHighlightBorder,
		SecondaryHighlightBorder,
		TertiaryHighlightBorder,

		PrimaryHighlightBackgroundHover,
		SecondaryHighlightBackgroundHover,
		TertiaryHighlightBackgroundHover,

		PrimaryHighlightForegroundHover,
		SecondaryHighlightForegroundHover,
		TertiaryHighlightForegroundHover,

		PrimaryHighlightBorderHover,
		SecondaryHighlightBorderHover,
		TertiaryHighlightBorderHover,

		PrimaryHighlightBackgroundAction,
		SecondaryHighlightBackgroundAction,
		TertiaryHighlightBackgroundAction,

		PrimaryHighlightForegroundAction,
		SecondaryHighlightForegroundAction,
		TertiaryHighlightForegroundAction,

		PrimaryHighlightBorderAction,
		SecondaryHighlightBorderAction,
		TertiaryHighlightBorderAction,

		DisabledPrimaryHighlightBackground,
		DisabledSecondaryHighlightBackground,
		DisabledTertiaryHighlightBackground,

		DisabledPrimaryHighlightForeground,
		DisabledSecondaryHighlightForeground,
		DisabledTertiaryHighlightForeground,

		DisabledPrimaryHighlightBorder,
		DisabledSecondaryHighlightBorder,
		DisabledTertiaryHighlightBorder,

		/// <summary>
		/// The element-specific highlights that follow are grouped by state rather than by element,
		/// so the hover, focus, selection and disabled entries for input, list, link and tab sit in
		/// separate runs further down.
		/// </summary>
		LinkHighlightForeground,

		InputHighlightBackground,
		InputHighlightPrimaryForeground,
		InputHighlightSecondaryForeground,
		InputHighlightBorder,
		InputHighlightSecondaryBackground,

		ListHighlightBackground,
		ListHighlightForeground,
		ListHighlightBorder,

		LinkHighlightForegroundHover,

		InputHighlightBackgroundHover,
		InputHighlightForegroundHover,
		InputHighlightBorderHover,

		ListHighlightBackgroundHover,
		ListHighlightForegroundHover,
		ListHighlightBorderHover,

		TabHighlightBorderHover,

		InputHighlightBackgroundAction,
		InputHighlightBorderAction,

		InputHighlightBackgroundFocus,
		InputHighlightForegroundFocus,
		InputHighlightBorderFocus,

		ListHighlightBackgroundFocus,
		ListHighlightForegroundFocus,
		ListHighlightBorderFocus,

		InputHighlightBackgroundSelection,
		InputHighlightBorderFeedback,

		InputHighlightForegroundSelection,
		InputHighlightBorderSelection,

		InputHighlightBackgroundFeedback,
		InputHighlightPrimaryForegroundFeedback,
		InputHighlightSecondaryForegroundFeedback,

		ListHighlightBackgroundSelection,
		ListHighlightForegroundSelection,
		ListHighlightBorderSelection,

		TabHighlightBorderSelection,

		DisabledInputHighlightBackground,
		DisabledInputHighlightForeground,
		DisabledInputHighlightBorder,

		DisabledLinkHighlightForeground,

		DisabledListHighlightBackground,
		DisabledListHighlightForeground,
		DisabledListHighlightBorder
	}
}
