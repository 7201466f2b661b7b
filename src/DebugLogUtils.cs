/*
 * Formats a list of strings, floats or ints as numbered lines for log output; the three overloads
 * build identical text.
 */
using System.Collections.Generic;
using UnityEngine;

public class DebugLogUtils
{
	public static string ListToItemizedString(List<string> list)
	{
		// For ["a","b"] this yields "\n0) a\n1) b\n"; an empty list returns just "\n".
		string output = "\n";
		for (int i = 0; i < list.Count; i++)
		{
			output = output + $"{i}) {list[i]}\n";
		}
		return output;
	}
          
	public static string ListToItemizedString(List<float> list)
	{
		string output = "\n";
		for (int i = 0; i < list.Count; i++)
		{
			output = output + $"{i}) {list[i]}\n";
		}
		return output;
	}

	public static string ListToItemizedString(List<int> list)
	{
		string output = "\n";
		for (int i = 0; i < list.Count; i++)
		{
			output = output + $"{i}) {list[i]}\n";
		}
		return output;
	}
}
