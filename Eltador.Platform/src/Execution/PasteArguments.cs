using System.Text;

namespace Eltador.Execution;

/// <summary>
/// Provides a method to append arguments to a command line.
/// This is taken from dotnet/runtime/src/libraries/System.Private.CoreLib/src/System/PasteArguments.cs.
/// See also: https://docs.microsoft.com/en-us/windows/win32/api/shellapi/nf-shellapi-commandlinetoargvw
/// </summary>
public static class PasteArguments
{
	private const char Quote = '\"';
	private const char Backslash = '\\';

	/// <summary>
	/// Appends one argument so that the CommandLineToArgvW rules described below read it back
	/// unchanged. A separating space is added only when the builder already holds text.
	/// </summary>
	public static void AppendArgument(StringBuilder stringBuilder, string argument)
	{
		if (stringBuilder.Length != 0)
		{
			stringBuilder.Append(' ');
		}

		// Parsing rules for non-argv[0] arguments:
		//   - Backslash is a normal character except followed by a quote.
		//   - 2N backslashes followed by a quote ==> N literal backslashes followed by unescaped quote
		//   - 2N+1 backslashes followed by a quote ==> N literal backslashes followed by a literal quote
		//   - Parsing stops at first whitespace outside of quoted region.
		//   - (post 2008 rule): A closing quote followed by another quote ==> literal quote, and parsing remains in quoting mode.
		if (argument.Length != 0 && ContainsNoWhitespaceOrQuotes(argument))
		{
			// Simple case - no quoting or changes needed.
			stringBuilder.Append(argument);
		}
		else
		{
			// Empty arguments and those with whitespace or quotes are wrapped in quotes; an empty
			// argument becomes "" so it still counts as one argument.
			stringBuilder.Append(Quote);
			int idx = 0;
			while (idx < argument.Length)
			{
				char c = argument[idx++];
				if (c == Backslash)
				{
					int numBackSlash = 1;
					while (idx < argument.Length && argument[idx] == Backslash)
					{
						idx++;
						numBackSlash++;
					}

					// A trailing run of backslashes is doubled so the closing quote stays
					// unescaped: a\\ becomes "a\\\\".
					if (idx == argument.Length)
					{
						// We'll emit an end quote after this so must double the number of backslashes.
						stringBuilder.Append(Backslash, numBackSlash * 2);
					}
					else if (argument[idx] == Quote)
					{
						// Backslashes will be followed by a quote. Must double the number of backslashes.
						stringBuilder.Append(Backslash, numBackSlash * 2 + 1);
						// 2N+1 backslashes then a quote yield N backslashes and a literal quote,
						// so \" in the input becomes \\\" in the output.
						stringBuilder.Append(Quote);
						idx++;
					}
					else
					{
						// Backslash will not be followed by a quote, so emit as normal characters.
						stringBuilder.Append(Backslash, numBackSlash);
					}

					continue;
				}

				if (c == Quote)
				{
					// Escape the quote so it appears as a literal. This also guarantees that we won't end up generating a closing quote followed
					// by another quote (which parses differently pre-2008 vs. post-2008.)
					stringBuilder.Append(Backslash);
					stringBuilder.Append(Quote);
					continue;
				}

				stringBuilder.Append(c);
			}

			stringBuilder.Append(Quote);
		}
	}

	/// <summary>
	/// Empty strings return true here, so the caller checks the length separately.
	/// </summary>
	private static bool ContainsNoWhitespaceOrQuotes(string s)
	{
		foreach (char c in s)
		{
			if (char.IsWhiteSpace(c) || c == Quote)
				return false;
		}

		return true;
	}
}
