/*
 * Base for CSV loaders that share the CsvReader and the StreamingAssets folder; subclasses set the
 * path and name.
 */
using UnityEngine;

public abstract class DataLoader
{
    protected CsvReader m_CsvReader = CsvReader.GetInstance();
    protected string m_GameDataPath = Application.streamingAssetsPath + "/";
    protected string m_FilePath;
    protected string m_FileName;
}
