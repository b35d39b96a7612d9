/*
 * Writes CSV reports to a Reports folder under the streaming assets path, one file per name. Each
 * write first creates the folder if needed and, if the file doesn't exist yet, creates it with a
 * header line. Rows are then appended as a number, a comma and the record's HP. The header of an
 * existing file is not checked.
 */
using System.IO;
using System.Text;
using UnityEngine;
using System.Collections.Generic;

namespace Utils
{
    public class SolverRecord
    {
        public int HP;

        public SolverRecord(int hp)
        {
            HP = hp;
        }

        /// <summary>
        /// The separator is not used; the record holds only HP.
        /// </summary>
        public StringBuilder GetRecord(string separator)
        {
            return new StringBuilder($"{HP}");
        }
    }

    public static class ReportsWriter
    {
        private static string m_DirectoryName = "Reports";
        private static string m_Separator = ",";

        private static void createFile(string[] header, string fileName)
        {
            string filePath = getFilePath(fileName);
            // CreateText would replace an existing file, but this method is reached only when none
            // exists.
            using (StreamWriter sw = File.CreateText(filePath))
            {
                StringBuilder strBuilder = new StringBuilder();
                for (int i = 0; i < header.Length; ++i)
                {
                    // Adds the separator before every header field but the first; for example,
                    // Episode and HP give Episode,HP.
                    if (strBuilder.Length != 0) { strBuilder.Append(m_Separator); }
                    strBuilder.Append(header[i]);
                }
                sw.WriteLine(strBuilder);
            }
        }

        public static void WriteReport(string[] header, List<SolverRecord> solverReport, string fileName)
        {
            verifyDirectory();
            verifyFile(header, fileName);
            string filePath = getFilePath(fileName);
            using (StreamWriter sw = File.AppendText(filePath))
            {
                for (int i = 0; i < solverReport.Count; ++i)
                {
                    StringBuilder strBuilder = new StringBuilder();
                    // Rows are numbered from 0 on each call, so two reports written to one file
                    // repeat the same numbers.
                    strBuilder.Append(i).Append(m_Separator).Append(solverReport[i].GetRecord(m_Separator));
                    sw.WriteLine(strBuilder);
                }
            }
        }

        public static void AppendRecord(string[] header, int episode, SolverRecord solverRecord, string fileName)
        {
            verifyDirectory();
            verifyFile(header, fileName);
            string filePath = getFilePath(fileName);
            using (StreamWriter sw = File.AppendText(filePath))
            {
                StringBuilder strBuilder = new StringBuilder();
                // Here the row number is the given episode rather than a position in a list.
                strBuilder.Append(episode).Append(m_Separator).Append(solverRecord.GetRecord(m_Separator));
                sw.WriteLine(strBuilder);
            }
        }

        private static void verifyDirectory()
        {
            string dir = getDirectoryPath();
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
        }

        private static void verifyFile(string[] header, string fileName)
        {
            if (!File.Exists(getFilePath(fileName)))
            {
                createFile(header, fileName);
            }
        }

        private static string getDirectoryPath()
        {
            return Application.streamingAssetsPath + "/" + m_DirectoryName;
        }

        private static string getFilePath(string fileName)
        {
            return getDirectoryPath() + "/" + fileName + ".csv";
        }
    }
}
