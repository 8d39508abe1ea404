/*
 * Collects debugging memory statistics. Log counts each reference-type value it passes through,
 * keyed by the current scope and the type, and returns the value unchanged so it can wrap an
 * expression. StartScope and EndScope set that scope; PrintAllocLog prints the counts, largest
 * first, and ResetAllocLog clears them. The texture report prints a header line and a fixed
 * message through the error log.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Diagnostics;

public static class MemStats {

    /// <summary>
    /// Always true, so every Log call is recorded.
    /// </summary>
    private static bool m_isLogging = true;

    /// <summary>
    /// Keys are "scope&lt;TAB&gt;type name", and the value is the number of Log calls made with
    /// that pair.
    /// </summary>
    private static Dictionary<string, LogRecord> m_logRecords = new Dictionary<string, LogRecord>();

    public class LogRecord {
        public int m_count;
    }

    public class PairLogRecordComparer : IComparer<KeyValuePair<string, LogRecord>> {
        public int Compare(KeyValuePair<string, LogRecord> x, KeyValuePair<string, LogRecord> y) {
            // Compares y with x, so sorting puts the largest count first.
            return y.Value.m_count.CompareTo(x.Value.m_count);
        }
    }

    public static void PrintReport() {
        MemStats.PrintTextureReport(true);
        MemStats.PrintTextureReport(false);        
    }

    public static void PrintTextureReport(bool onlyUncompressed) {
        StringBuilder sb = new StringBuilder();
        sb.Append("Name or Filepath\tSize (bytes)\tWidth\tHeight\tFormat\tBPP\tMip Count");
        int uncompressedCount = 0;
        if (onlyUncompressed) {
            if (uncompressedCount > 0) {
                UnityEngine.Debug.LogError("UNCOMPRESSED TEXTURES\n" + sb);
            } else {
                UnityEngine.Debug.LogError("NO UNCOMPRESSED TEXTURES FOUND");
            }
        } else {
            UnityEngine.Debug.LogError("LOADED TEXTURES\n" + sb);
        }
    }
 
    /// <summary>
    /// Returns its argument as is; Log uses it to wrap the record it creates.
    /// </summary>
    public static T Ignore<T>(T obj) { return obj; }

    /// <summary>
    /// An empty string means no scope is open; the key then starts with a bare tab.
    /// </summary>
    private static string m_currentScope = string.Empty;
    public static void StartScope(string scope) {
        // Scopes do not nest: opening one while another is open fails the assertion.
        DBG.Assert(m_currentScope == string.Empty);
        m_currentScope = scope;
    }

    public static void EndScope(string scope) {
        // The name passed must match the scope that was opened.
        DBG.Assert(m_currentScope == scope);
        m_currentScope = string.Empty;
    }

    public static T Log<T>(T obj) {
        if (m_isLogging) {
            Type type = typeof(T);

            // Value types are not counted in the log.
            if (type.IsValueType) {
                return obj;
            }
            
            // create an index based on the scope of a call and the type involved.
            string k = m_currentScope + "\t" + type;

            if (m_logRecords.ContainsKey(k)) {
                m_logRecords[k].m_count++;
            } else {
                m_logRecords.Add(k, Ignore<LogRecord>(new LogRecord()));
                m_logRecords[k].m_count = 1;
            }
        }
        return obj;
        
    }

    public static void PrintAllocLog() {
        StringBuilder sb = new StringBuilder();
        
        if (m_logRecords.Count == 0) {
            UnityEngine.Debug.LogError("No calls to MemStats.Log. See MemStats.cs for instructions on how to use a regex to mark up the codebase with log calls.");
            return;
        }

        sb.Append("MEMSTATS ALLOC LOG\nScope\tType\tCount\tSample Callers (Filename:Line)\n");

        // The dictionary pairs are copied into an array so they can be sorted with the comparer.
        KeyValuePair<string, LogRecord>[] pairLogRecords = m_logRecords.Select(pair => new KeyValuePair<string, LogRecord>(pair.Key, pair.Value)).ToArray();
        Array.Sort(pairLogRecords, new PairLogRecordComparer());
        foreach (var pair in pairLogRecords) {
            string recordKey = pair.Key;
            LogRecord rec = pair.Value;
            sb.Append(recordKey + "\t" + rec.m_count);
            sb.Append("\n");
        }
        UnityEngine.Debug.LogError(sb);
    }

    public static void ResetAllocLog() {
        m_logRecords.Clear();
    }
}
