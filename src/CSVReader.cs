/*
 * Parses a CSV TextAsset into a 2D string grid indexed [column, row], using one regular expression
 * per line to find fields, and can log the grid.
 */
using UnityEngine;
using System;
using System.Text.RegularExpressions;
using System.Linq;

public class CSVReader {
	/// <summary>
	/// Each match is an empty field before a comma or line break, a quoted field with doubled
	/// quotes inside, or an unquoted run; the trailing comma is consumed.
	/// </summary>
	const string SPLIT_RE = @"(((?<x>(?=[,\r\n]+))|""(?<x>([^""]|"""")+)""|(?<x>[^,\r\n]+)),?)";
	
	public string[,] SplitCsvGrid(TextAsset csvFile){
		string[] lines = csvFile.text.Split ("\n"[0]);
		int width = 0;
		for (int i = 0; i < lines.Length; i++) {
			string[] row = SplitCsvLine (lines[i]);
			width = Mathf.Max(width, row.Length);
		}
		
		// The first pass sizes the grid to the widest row. The extra column and row stay null, and
		// DebugOutputGrid's GetUpperBound loops stop just before them.
		string[,] outputGrid = new string[width + 1, lines.Length + 1];
		for (int j = 0; j < lines.Length; j++) {
			string[] row = SplitCsvLine (lines [j]);
			for (int i = 0; i < row.Length; i++) {
				outputGrid [i, j] = row [i];
				outputGrid [i, j] = outputGrid [i, j].Replace ("\"\"", "\"");
			}
		}
		return outputGrid;
	}
	
	// splits a CSV row 
	string[] SplitCsvLine(string line) {
		return (from Match m in Regex.Matches(line,
		                                      SPLIT_RE, 
		                                      RegexOptions.ExplicitCapture)
				select m.Groups[1].Value).ToArray();
	}
	
	public void DebugOutputGrid(string[,] grid){
		string theOutput = "";
		for(int j = 0; j < grid.GetUpperBound(1); j++){
			for(int i = 0; i < grid.GetUpperBound(0); i++){
				theOutput += grid[i,j];
				theOutput += "|";
			}
			theOutput += "\n";
		}
		Debug.Log(theOutput);
	}
	
}
