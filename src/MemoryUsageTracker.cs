/*
 * Measures managed and process memory in two separate ways. Start() plus Snapshot(id) record
 * absolute Mono and MemoryMgr readings and report each snapshot as a difference from the starting
 * readings. Start(id) and End(id) bracket a piece of code, forcing a collection at End and storing
 * the Mono-heap change per id as a positive or negative sample. GetMemoryUsageInfo turns both sets
 * of data into a text report. All state is static, so every caller shares it.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class MemoryUsageTracker {
    /// <summary>
    /// Per-id lists of Mono-heap growth in bytes; End always creates both this list and the
    /// negative one, so the report can index either by the same id.
    /// </summary>
    public static Dictionary<string, List<int>> m_positiveMemoryRecords = new Dictionary<string, List<int>>();
    public static Dictionary<string, List<int>> m_negativeMemoryRecords = new Dictionary<string, List<int>>();

    /// <summary>
    /// Holds an id only between its Start(id) and End(id); calling End without Start throws because
    /// the indexer finds no key.
    /// </summary>
    public static Dictionary<string, uint> m_startMemoryUsed = new Dictionary<string, uint>();

    /// <summary>
    /// Set by Start(); when true the report adds the starting values and every snapshot.
    /// </summary>
    static bool m_snapshotmode = false;
    static int m_monostartingMem = 0;
    static Dictionary<string, int> m_monosnapshots = new Dictionary<string, int>();
    static int m_kernelstartingMem = 0;
    static Dictionary<string, int> m_kernelsnapshots = new Dictionary<string, int>();
    
    public static void Start() {
        m_snapshotmode = true;
        // Collecting first keeps garbage that can already be freed out of the baseline.
        GC.Collect();
        m_monostartingMem = (int)Profiler.GetMonoUsedSize();
        m_kernelstartingMem = MemoryMgr.GetUsedMemory();
    }

    public static void Snapshot(string id) {
        GC.Collect();
        m_monosnapshots[id] = (int)Profiler.GetMonoUsedSize();
        m_kernelsnapshots[id] = MemoryMgr.GetUsedMemory();
    }

    public static void Start(string id) {
        m_startMemoryUsed[id] = Profiler.GetMonoUsedSize();
    }

    public static void End(string id) {
        GC.Collect();
        // Casts the unsigned difference to int, so a shrinking heap gives a negative value.
        int difference = (int)(Profiler.GetMonoUsedSize() - m_startMemoryUsed[id]);

        if (!m_negativeMemoryRecords.ContainsKey(id)) {
            m_negativeMemoryRecords[id] = new List<int>();
        }
        
        if (!m_positiveMemoryRecords.ContainsKey(id)) {
            m_positiveMemoryRecords[id] = new List<int>();
        }

        if (difference < 0) {
            UnityEngine.Debug.Log("negative memory record");
            m_negativeMemoryRecords[id].Add(difference);
        }
        else {
            m_positiveMemoryRecords[id].Add(difference);
        }
            
        // Removing the id lets the next Start(id) begin a new sample.
        m_startMemoryUsed.Remove(id);

        
    }

    public static string GetMemoryUsageInfo() {

        List<KeyValuePair<string, int>> avgMemUsage = new List<KeyValuePair<string,int>>();
        foreach (KeyValuePair<string, List<int>> diffList in m_positiveMemoryRecords) {
            if (diffList.Value.Count == 0) {
                continue;
            }
            int sum = 0;
            
            foreach (int x in diffList.Value) {
                sum += x;
            }

            // Only the positive samples are averaged, yet the result is multiplied by all calls:
            // samples 100 and 300 plus one negative give avg 200 and total 200 * 3 = 600.
            int avg = sum / diffList.Value.Count;
            int numCalls = m_positiveMemoryRecords[diffList.Key].Count + m_negativeMemoryRecords[diffList.Key].Count;
            avgMemUsage.Add(new KeyValuePair<string, int>(diffList.Key, avg*numCalls));
        }



        avgMemUsage.Sort(
            delegate(KeyValuePair<string, int> x, KeyValuePair<string, int> y) {
            // Sorts by total in descending order, so the largest consumers come first.
            if (x.Value == y.Value) 
                return 0;
            else if (x.Value > y.Value) 
                return -1;
            else 
                return 1;
        });


        string res = string.Empty;
        int totalMemUsage = 0;
        foreach (KeyValuePair<string, int> kvp in avgMemUsage) {

            int count = m_positiveMemoryRecords[kvp.Key].Count + m_negativeMemoryRecords[kvp.Key].Count;
            int sum = kvp.Value;
            totalMemUsage+=sum;
            // Recovers the per-call average: 600 / 3 = 200, so the line reads "3 id * 200 = 600".
            int avg = sum / count;

            res += count.ToString() + " " + kvp.Key + " * " + avg.ToString() + " = " + sum.ToString() + "\n";
        }

        if (m_snapshotmode) {
            res += "Starting Mono: " + m_monostartingMem + "\n";
            int pageSize = MemoryMgr.GetPageSize();
            // Kernel readings are multiplied by the page size, while Mono readings are printed as
            // they are.
            res += "Starting Kernel: " + m_kernelstartingMem*pageSize + "\n";
            foreach (KeyValuePair<string, int> d in m_monosnapshots) {
                int monoUsed = m_monosnapshots[d.Key];
                res += "M: " + d.Key + " : " + (monoUsed-m_monostartingMem) + "\n";
                // Every mono snapshot key also has a kernel entry, because Snapshot writes both
                // maps together.
                int kernelUsed = m_kernelsnapshots[d.Key];
                res += "K: " + d.Key + " : " + (kernelUsed-m_kernelstartingMem)*pageSize + "\n";
            }
        }
        return res;
    }
}
