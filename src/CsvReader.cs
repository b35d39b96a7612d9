/*
 * Reads a comma-separated file into rows of string cells and parses single cells on request. Every
 * DataLoader uses the one shared instance, and each LoadFile clears the previous data, so a caller
 * must read its values before another file is loaded.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;

/// <summary>
/// CSVファイルを読むクラス
/// </summary>
public class CsvReader
{
    static CsvReader instance;
    public List<string[]> m_ArrayData;

    public static CsvReader GetInstance()
    {
        if (instance == null)
        {
            instance = new CsvReader();
        }
        return instance;
    }
    private CsvReader()
    {
        m_ArrayData = new List<string[]>();
    }

    /// <summary>
    /// 文字列を取得
    /// </summary>
    public string GetString(int row, int col)
    {
        return m_ArrayData[row][col];
    }
    /// <summary>
    /// int型で値を取得
    /// </summary>
    public int GetInt(int row, int col)
    {
        return Int32.Parse(m_ArrayData[row][col]);
    }
    /// <summary>
    /// float型で値を取得
    /// </summary>
    public float GetFloat(int row, int col)
    {
        return float.Parse(m_ArrayData[row][col]);
    }
    /// <summary>
    /// bool型で値を取得
    /// </summary>
    public bool GetBool(int row, int col)
    {
        // Only the integer 1 is true; other integers are false, and non-numeric text throws.
        if (Int32.Parse(m_ArrayData[row][col]) == 1)
        {
            return true;
        }
        return false;
    }
    /// <summary>
    /// ファイルを読む
    /// </summary>
    public void LoadFile(string path, string fileName)
    {
        m_ArrayData.Clear();

        StreamReader reader = null;

        try
        {
            // If the file cannot be opened, the method returns with the data left empty.
            reader = File.OpenText(path + "//" + fileName);
        }
        catch
        {
            return;
        }

        string lineString;
        while ((lineString = reader.ReadLine()) != null)
        {
            // This is a plain split: quoted commas are not kept together, and each line becomes
            // one row.
            m_ArrayData.Add(lineString.Split(',')); // "," で区切る
        }
        // 閉じる
        reader.Close();
        reader.Dispose();
    }
}
