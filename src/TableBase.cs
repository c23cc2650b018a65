/*
 * Static helpers that turn the string cells of a table row into values. GetCell picks a column
 * with a fallback, GetInt parses that cell as an integer, and GetPrice reads a comma-separated
 * list of name:amount pairs into ItemPrice entries.
 */
using UnityEngine;
using System;

public class TableBase : MonoBehaviour
{

    public static ItemPrice[] GetPrice(string cell)
    {
        if (cell == string.Empty)
        {
            return new ItemPrice[0];
        }
        string[] split = cell.Split(new char[] { ',' });
        ItemPrice[] prices = new ItemPrice[split.Length];
        int count = 0;
        foreach (string set in split)
        {
            // Each entry is trimmed and then split on ':', so " gold:5" becomes ItemPrice("gold",
            // 5).
            string[] parts = set.Trim().Split(new char[] { ':' });
            prices[count] = new ItemPrice(parts[0], int.Parse(parts[1]));
            ++count;
        }
        return prices;
    }

    public static string GetCell(string[] row, object column, string defaultValue = "")
    {
        if (column == null)
        {
            return defaultValue;
        }
        // The column is unboxed as an int; a column past the row's end or an empty cell yields
        // defaultValue.
        int columnNo = (int)column;
        if (row.Length <= columnNo)
        {
            return defaultValue;
        }
        string cell = row[columnNo];
        if (cell == string.Empty)
        {
            return defaultValue;
        }
        return cell;
    }

    public static int GetInt(string[] row, object column, int defaultValue = 0)
    {
        string cell = GetCell(row, column, defaultValue.ToString());
        if (cell == string.Empty)
        {
            return 0;
        }
        return int.Parse(cell);
    }
}
