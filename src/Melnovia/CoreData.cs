/*
 * Holds a save record that wraps game data of any default-constructible type together with save
 * count, last update time, version and past promotion values, plus a separate metadata block. The
 * outer class's properties read and write straight through to the wrapper, so those values live
 * next to the game data inside it.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Security.Cryptography;
using System.IO.Compression;

namespace Melnovia
{
    public class MetaData
    {
        public string Hash;
        public string Error;
        public double RealTimediff;
    }

    /// <summary>
    /// The new() constraint lets the wrapper build an empty game object, so a fresh record starts
    /// with non-null game data.
    /// </summary>
    public class CoreData<GameDataType> : SerializedSaveType where GameDataType : new()
    {
        public MetaData Meta = new MetaData();
        public GameWrapper Wrapper = new GameWrapper();

        public long SaveCount
        {
            get { return Wrapper.SaveCount; }
            set { Wrapper.SaveCount = value; }
        }

        public double LastUpdateTime
        {
            get { return Wrapper.LastUpdateTime; }
            set { Wrapper.LastUpdateTime = value; }
        }

        public string Version
        {
            get { return Wrapper.Version; }
            set { Wrapper.Version = value; }
        }

        /// <summary>
        /// Like the other forwarding properties, this keeps no state of its own, so replacing
        /// Wrapper changes what each of them returns.
        /// </summary>
        public Dictionary<string, double> PastPromotions
        {
            get { return Wrapper.PastPromotions; }
            set { Wrapper.PastPromotions = value; }
        }

        public class GameWrapper : SerializedSaveType
        {
            public GameDataType Game = new GameDataType();

            public long SaveCount { get; set; }

            public double LastUpdateTime { get; set; }

            public string Version { get; set; }

            public Dictionary<string, double> PastPromotions
            {
                get { return pastPromotions; }
                set { pastPromotions = value; }
            }

            /// <summary>
            /// Starts as an empty dictionary, though the setter above accepts any value, including
            /// null.
            /// </summary>
            private Dictionary<string, double> pastPromotions = new Dictionary<string, double>();
        }
    }

    public class SaveTransferObject
    {
        public string Wrapper;
        public MetaData Meta = new MetaData();
    }
}
