using System.Collections.Generic;

namespace Gateways
{
	partial class ThoughtBubble
	{
		const int PAGE_LINES = 4;

		/// <summary>
		/// Wraps the thought to the width inside the bubble and cuts it into pages of exactly
		/// PAGE_LINES lines, padded with blank lines, as Draw expects. A line holding only "#" ends
		/// a page early, and blank lines at the top of a page are dropped.
		/// </summary>
		void FindPages(string text)
		{
			List<string> found = new List<string>();
			List<string> lines = new List<string>();
			foreach (string line in TextMan.LineBreak(Global.gamefont, text, TextSize, br.X - tl.X - 2 * TEXT_OFFSET.X))
			{
				if (line == "#")
					EndPage(found, lines);
				else if (line != "" || lines.Count > 0)
				{
					lines.Add(line);
					if (lines.Count == PAGE_LINES)
						EndPage(found, lines);
				}
			}
			EndPage(found, lines);
			pages = found.ToArray();
		}

		static void EndPage(List<string> found, List<string> lines)
		{
			if (lines.Count == 0)
				return;
			while (lines.Count < PAGE_LINES)
				lines.Add("");
			found.Add(string.Join("\n", lines));
			lines.Clear();
		}
	}
}
