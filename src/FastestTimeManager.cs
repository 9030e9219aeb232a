/*
 * Keeps a board of fastest times for each level, shortest first and capped at
 * C_MAX_TIMES_PER_LEVEL. It stores the boards as XML in times_cache.dat under
 * GlobalStorageManager.RootPath and sends them to other gamers in the session. ReportTime merges
 * times into the boards and raises IsSaveRequired. SaveFastestTimes writes the boards and clears
 * that flag, while LoadFastestTimes replaces the boards from disk and sets IsLoaded.
 * MH_ShareFastestTimes passes received boards back through ReportTime.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using DreamscapeEngine;
using System.IO;
using BattleHavoc.Networking;
using DreamscapeEngine.Networking;
using Microsoft.Xna.Framework.Net;

namespace BattleHavoc
{
    /// <summary>
    /// One board entry; public fields and a public parameterless constructor let XmlSerializer
    /// write it and rebuild it.
    /// </summary>
    [Serializable]
    public class FastestTimeRecord
    {
        public string GamerTag;
        public float Time;
        /// <summary>
        /// ReportTime only ever turns this from false to true on an existing entry, and times
        /// received through MH_ShareFastestTimes arrive with it set.
        /// </summary>
        public bool Live;

        public FastestTimeRecord()
        {

        }

        public FastestTimeRecord(string tag, float time, bool live)
        {
            GamerTag = tag;
            Time = time;
            Live = live;
        }
    }

    public static class FastestTimeManager
    {
        /// <summary>
        /// A faster time arriving at a full board pushes the slowest entry out.
        /// </summary>
        public const int  C_MAX_TIMES_PER_LEVEL = 15;

        /// <summary>
        /// Once failed saves reach this count, SaveFastestTimes clears IsSaveRequired and resets
        /// the counter.
        /// </summary>
        private const int C_MAX_FAILED_READ_WRITE_ATTEMPTS = 10;
        private static int FailedReadWriteAttempts = 0;

        /// <summary>
        /// Indexed by level, and each inner list is sorted by Time ascending. Null until
        /// ReportTime, GetFastestTimesForLevel or LoadFastestTimes (when storage is available)
        /// creates it.
        /// </summary>
        private static List<List<FastestTimeRecord>> FastestTimes;

        public static bool IsLoaded { get; private set; }
        public static bool IsSaveRequired { get; private set; }

        /// <summary>
        /// Walks the board from the fastest entry and acts at the first slot that applies: an empty
        /// slot, the same record, or a slower time. Example: for board 10, 12, 15, a report of 11
        /// skips 10, finds 12 slower and inserts at index 1, giving 10, 11, 12, 15. On a full board
        /// whose entries are all no slower, and none of them matches, nothing changes.
        /// </summary>
        public static void ReportTime(int levelIndex, string gamer, float time, bool live)
        {
            if (time == 0)
                return;

            if (FastestTimes == null)
                FastestTimes = new List<List<FastestTimeRecord>>();

            // SaveFastestTimes and ShareFastestTimes lock this same object, so these three never
            // work on the boards at once.
            lock (FastestTimes)
            {
                //put in default entires for levels which don't exist yet
                for (int i = FastestTimes.Count; i <= levelIndex; i++)
                {
                    // Example: with 2 boards and levelIndex 4, empty boards are added for levels
                    // 2, 3 and 4.
                    FastestTimes.Add(new List<FastestTimeRecord>());
                }

                for (int i = 0; i < C_MAX_TIMES_PER_LEVEL; i++)
                {
                    if (i >= FastestTimes[levelIndex].Count)
                    {
                        FastestTimes[levelIndex].Add(new FastestTimeRecord(gamer, time, live));
                        IsSaveRequired = true;
                        break;
                    }
                    else if (FastestTimes[levelIndex][i].Time == time && FastestTimes[levelIndex][i].GamerTag == gamer)
                    {
                        // The same gamer with the same time counts as the same record, so a board
                        // received again adds no duplicates. The only change allowed is raising
                        // Live.
                        if (!FastestTimes[levelIndex][i].Live && live)
                        {
                            FastestTimes[levelIndex][i].Live = true;
                            IsSaveRequired = true;
                        }
                        break;
                    }
                    else if (FastestTimes[levelIndex][i].Time > time)
                    {
                        // The new time goes in before the first slower time, so equal times from
                        // other gamers stay ahead of it.
                        FastestTimes[levelIndex].Insert(i, new FastestTimeRecord(gamer, time, live));
                        // An insert can bring the count to 16; the slowest entry is dropped to
                        // keep the cap.
                        if (FastestTimes[levelIndex].Count > C_MAX_TIMES_PER_LEVEL)
                            FastestTimes[levelIndex].RemoveAt(FastestTimes[levelIndex].Count - 1);
                        IsSaveRequired = true;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns a new array, or an empty one for a level without a board yet. The records in it
        /// are the same objects the board holds.
        /// </summary>
        public static FastestTimeRecord[] GetFastestTimesForLevel(int levelIndex)
        {
            if (FastestTimes == null)
                FastestTimes = new List<List<FastestTimeRecord>>();

            if (levelIndex >= FastestTimes.Count)
                return new FastestTimeRecord[0];

            return FastestTimes[levelIndex].ToArray();
        }

        public static void SaveFastestTimes()
        {
            if (!GlobalStorageManager.CanSaveData)
                return;

            lock (FastestTimes)
            {
                string filename = Path.Combine(GlobalStorageManager.RootPath, "times_cache.dat");

                try
                {
                    //copy the times list before serializing
                    List<List<FastestTimeRecord>> FastestTimesCache = new List<List<FastestTimeRecord>>();
                    // This copies only the outer list; the inner boards and records are shared
                    // with the manager.
                    FastestTimesCache.AddRange(FastestTimes);

                    //delete any already existing file and create a new one
                    if (File.Exists(filename))
                        File.Delete(filename);
                    FileStream file = new FileStream(filename, FileMode.Create);

                    try
                    {
                        //serialize the fastest times to a file
                        XmlSerializer ser = new XmlSerializer(typeof(List<List<FastestTimeRecord>>));
                        ser.Serialize(file, FastestTimesCache);
                    }
                    finally
                    {
                        file.Close();
                        file.Dispose();
                    }

                    IsSaveRequired = false;
                }
                catch
                {
                    // Any exception lands here and leaves IsSaveRequired set, so a later call
                    // tries again.
                    FailedReadWriteAttempts++;
                    if (FailedReadWriteAttempts >= C_MAX_FAILED_READ_WRITE_ATTEMPTS)
                    {
                        FailedReadWriteAttempts = 0;
                        IsSaveRequired = false;
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the boards, and any times reported before the call, with the file's contents.
        /// If the file is missing or cannot be deserialized, the boards are left empty. Does
        /// nothing while storage is unavailable.
        /// </summary>
        public static void LoadFastestTimes()
        {
            if (!GlobalStorageManager.CanSaveData)
                return;

            string filename = Path.Combine(GlobalStorageManager.RootPath, "times_cache.dat");

            //check that file exists
            if (File.Exists(filename))
            {
                //open file
                FileStream file = new FileStream(filename, FileMode.Open);

                try
                {
                    try
                    {
                        //deserialize fastest times
                        XmlSerializer ser = new XmlSerializer(typeof(List<List<FastestTimeRecord>>));
                        FastestTimes = (List<List<FastestTimeRecord>>)ser.Deserialize(file);
                    }
                    catch
                    {
                        FastestTimes = new List<List<FastestTimeRecord>>();
                    }
                }
                finally
                {
                    file.Close();
                    file.Dispose();
                }
            }
            else
            {
                FastestTimes = new List<List<FastestTimeRecord>>();
            }

            IsLoaded = true;
        }

        /// <summary>
        /// One message object is reused for every send; it borrows the live boards only while
        /// locked.
        /// </summary>
        private static NM_ShareFastestTimes FastestTimesMessage = new NM_ShareFastestTimes();

        /// <summary>
        /// Sends every board from the session's first local gamer to one gamer, reliably. Returns
        /// quietly when there is no session or no boards. Locks the boards first and then the
        /// message, and clears the borrowed reference after sending.
        /// </summary>
        internal static void ShareFastestTimes(BattleHavocModule modul, NetworkGamer gamer)
        {
            if (modul.NetworkManager.ActiveSession == null)
                return;

            if (FastestTimes == null || FastestTimes.Count == 0)
                return;

            lock (FastestTimes)
            {
                lock (FastestTimesMessage)
                {
                    FastestTimesMessage.FastestTimes = FastestTimes;

                    modul.NetworkManager.MessageManager.SendMessageToClient(
                       modul.NetworkManager.ActiveSession.LocalGamers[0],
                       FastestTimesMessage,
                       gamer,
                       SendDataOptions.Reliable);

                    FastestTimesMessage.FastestTimes = null;
                }
            }
        }
    }
}
