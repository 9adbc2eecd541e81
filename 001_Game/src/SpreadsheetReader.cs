/*
 * Parses tab-separated text in which the first cell of each line marks its kind: "#" lines are
 * skipped, an "H" line names the fields, and any other line is data. Only positions with a
 * non-empty header name are kept, so data rows hold those cells in header order with double quotes
 * trimmed. Get reads data[col][row], so col picks the data line and row picks the field.
 * GetColumns counts the data lines and GetRows the named fields. The Int and Float getters return
 * 0 when parsing fails.
 */
using System.IO;
using System;
using System.Collections.Generic;

public class SpreadsheetReader {
	int columns;
	int rows;
	Dictionary<string, int> header = new Dictionary<string, int>();
	List<List<string>> data = new List<List<string>>();

	// タブ区切りのテキストを指定してSpreadsheetReaderを生成
	public SpreadsheetReader(string txt,  bool isEnabledFlagColumn = false) {
		Parse(txt);
	}

	private void Parse(string txt) {
		var reader = new System.IO.StringReader (txt);
		string text;
		var columnNumbers = new System.Collections.Generic.HashSet<int>();
		columns = 0;
		while ((text = reader.ReadLine()) != null) {
			var row = new List<string>();
			var values = text.Split('\t');
			if (values[0] == "#") { //#はコメント
				continue;//コメント
			} else if (values[0] == "H") { //Hはheader
				int columnNumber = 0;
				for (int j = 1; j < values.Length; j++) {
					if (string.IsNullOrEmpty (values [j])) {continue;}
					// A duplicate name makes Add throw; for "H\tid\t\tname", id maps to 0 and name
					// to 1, and raw positions 1 and 3 are kept.
					header.Add(values[j], columnNumber);
					columnNumbers.Add(j);
					columnNumber++;
				}
				rows = columnNumber;

			} else {
				if (header.Count == 0) {
					continue;
				}
				for (int j = 1; j < values.Length; j++) {
					if (!columnNumbers.Contains (j)) {
						continue;
					}
					row.Add(values[j].Trim(new char[]{'"'}));
				}
				data.Add(row);
				columns++;
			}
		}
	}
	public int GetColumns() {
		return columns;
	}
	public int GetRows() {
		return rows;
	}

	public string Get(int row, int col)	 {
		return data[col][row];
	}

	public string Get(string name, int col) {
		return Get(header[name], col);
	}
	public int GetInt(int row, int col)	 {
		int result = 0;
		int.TryParse(Get(row, col), out result);
		return result;
	}

	public int GetInt(string name, int col) {
		int result = 0;
		int.TryParse(Get(name, col), out result);
		return result;
	}
	public float GetFloat(int row, int col)	 {
		float result = 0f;
		float.TryParse(Get(row, col), out result);
		return result;
	}

	public float GetFloat(string name, int col) {
		float result = 0f;
		float.TryParse(Get(name, col), out result);
		return result;
	}

}
