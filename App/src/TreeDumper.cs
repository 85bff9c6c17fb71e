/*
 * Renders an asset tree as indented text with one line per node. Dump switches the thread to
 * invariant culture, writes a root line, walks the tree recursively, and then restores the
 * caller's culture. For each node, the line shows its id and a typed value string. Its GetNodes
 * children follow, and then its indexed children if it is an ElementAccessor, each set two spaces
 * deeper.
 */
using System.Linq;
using System.Text;

namespace App
{
	public static class TreeDumper
	{
		public static string Dump( AppearanceAsset source )
		{
			var currentCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
			// Invariant culture keeps the formatted numbers and dates the same on every machine,
			// so 1.5 prints as "1.5" and never as "1,5".
			System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
			try
			{
				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				// The root line has no "<" prefix, and its children start at indent zero.
				var root = sb.AppendLine( $"Root : {((AssetNode)source).ElementId}" );
				CopyPropertyTreeToStringBuilder( source, sb, 0 );

				return sb.ToString();
			}
			finally
			{
				// This runs in finally, so the caller's culture comes back even if the traversal
				// throws.
				System.Threading.Thread.CurrentThread.CurrentCulture = currentCulture;
			}
		}

		private static void CopyPropertyTreeToStringBuilder( ElementAccessor source, System.Text.StringBuilder target, int indentationLevel )
		{
			for ( var i = 0; i < source.ChildElementCount; i++ )
				CopyNodeToStringBuilder( source[i], target, indentationLevel );
		}
		private static void CopyNodeToStringBuilder( AssetNode source, System.Text.StringBuilder target, int indentationLevel )
		{
			string indent = new string( ' ', indentationLevel );
			// The indent is indentationLevel spaces, so a node at depth 2 gets 4 spaces.
			var newNode = target.AppendLine( $"{indent}<{source.ElementId} {getValueString( source )}" ); // start elementtag

			foreach ( var childNode in source.GetNodes() )
				CopyNodeToStringBuilder( childNode, target, indentationLevel + 2 );
			// This runs after the GetNodes children, so indexed children print below them at the
			// same depth.
			if ( source is ElementAccessor container )
				CopyPropertyTreeToStringBuilder( container, target, indentationLevel + 2 );
		}

		private static string getValueString( AssetNode source )
		{
			AssetNode t = source;
			// The checks run in order and the first matching type wins; any other node type falls
			// back to Describe.
			if ( t is IntegerNode integerNode )
				return $"int Value:\"{integerNode.Value}\"";
			if ( t is StringNode stringNode )
				return $"string Value:\"{stringNode.Value}\"";
			if ( t is BooleanNode booleanNode )
				return $"bool Value:\"{booleanNode.Value}\"";
			if ( t is PairNode pairNode )
				return string.Format( EmbeddedStrings.GetString( 22531 ), pairNode.Value, pairNode.Unit );
			if ( t is NullNode nullNode )
				return string.Format( EmbeddedStrings.GetString( 22554 ), nullNode.Value );
			if ( t is DateNode dateNode )
				return string.Format( EmbeddedStrings.GetString( 22575 ), dateNode.Value );
			if ( t is GuidNode guidNode )
				return string.Format( EmbeddedStrings.GetString( 22594 ), guidNode.Value );
			if ( t is ByteNode byteNode )
				return string.Format( EmbeddedStrings.GetString( 22615 ), byteNode.Value );
			if ( t is CharNode charNode )
				return string.Format( EmbeddedStrings.GetString( 22638 ), charNode.Value );
			if ( t is RangeNode rangeNode )
				return string.Format( EmbeddedStrings.GetString( 22663 ), rangeNode.Value[0], rangeNode.Value[1] );
			if ( t is DoubleArrayNode doubleArray )
				return string.Format( EmbeddedStrings.GetString( 22694 ), string.Join( ",", doubleArray.Value.Select( x => x.ToString( "F2" ) ) ) );
			if ( t is DoubleListNode doubleList )
				return string.Format( EmbeddedStrings.GetString( 22694 ), string.Join( ",", doubleList.Value.Select( x => x.ToString( "F2" ) ) ) );

			return source.Describe();
		}

	}
}
