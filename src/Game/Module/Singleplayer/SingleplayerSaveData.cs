/*
 * Keeps one player's single-player progress, a completion flag and a best time for each stage, and
 * stores it as XML in a file in that player's storage container. Each stage entry holds a
 * reference back to its save data, so setting either value raises NeedSave. Load deserializes the
 * file, reattaches the player, restores those references with RebindData, then reports each
 * stage's best time. Save writes only when the player can save data.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Collections.Generic;

using Microsoft.Xna.Framework;

using DreamscapeEngine.Game;
using DreamscapeEngine.Game.Entities;

using BattleHavoc.Game.Entities.Units;

namespace BattleHavoc.Game.Module.Singleplayer
{
	[Serializable]
	public class SingleplayerStageStatistics
	{
		/// <summary>
		/// XmlSerializer skips private fields, so this reference is neither written nor read back
		/// and stays null after loading until RebindData sets it; while it is null, the setters
		/// below do not raise NeedSave.
		/// </summary>
		private SingleplayerSaveData ParentData = null;
		private bool m_isComplete = false;
		private float m_best_time;

		public void SetParentData( SingleplayerSaveData data )
		{
			this.ParentData = data;
		}

		public bool IsComplete
		{
			get
			{
				return this.m_isComplete;
			}
			set
			{
				this.m_isComplete = value;
				if( this.ParentData != null )
					this.ParentData.NeedSave = true;
			}
		}

		public float BestTime
		{
			get
			{
				return this.m_best_time;
			}
			set
			{
				this.m_best_time = value;
				if( this.ParentData != null )
					this.ParentData.NeedSave = true;
			}
		}
	}

	[Serializable]
	public class SingleplayerSaveData
	{
		/// <summary>
		/// Kept out of the XML; the stage setters raise it and a completed Save clears it.
		/// </summary>
		[XmlIgnore()]
		public bool NeedSave = false;

		private Player m_player;
		private List< SingleplayerStageStatistics > m_stage_statistics;

		/// <summary>
		/// Not serialized; Load assigns the player again after deserializing.
		/// </summary>
		[XmlIgnore()]
		public Player MasterPlayer
		{
			get
			{
				return this.m_player;
			}
			set
			{
				this.m_player = value;
			}
		}

		public List< SingleplayerStageStatistics > StageStatistics
		{
			get
			{
				return this.m_stage_statistics;
			}
			set
			{
				this.m_stage_statistics = value;
			}
		}

		public SingleplayerSaveData() // Needed for desearlization purposes
		{
			this.StageStatistics = new List< SingleplayerStageStatistics >();
		}

		public SingleplayerSaveData( Player p )
		{
			this.MasterPlayer = p;
			this.StageStatistics = new List< SingleplayerStageStatistics >();
		}

		public SingleplayerStageStatistics GetStageStatistics( int stage_index )
		{
			// Grows the list up to the requested index. With 2 entries and stage_index 4, entries
			// for indices 2, 3 and 4 are added and entry 4 is returned. New entries do not raise
			// NeedSave. A negative index makes the list indexer throw ArgumentOutOfRangeException.
			for( int i = this.StageStatistics.Count; i <= stage_index; i++ )
			{
				SingleplayerStageStatistics statstics = new SingleplayerStageStatistics();
				statstics.SetParentData( this );
				this.StageStatistics.Add( statstics );
			}
			return this.StageStatistics[ stage_index ];
		}

		public void Save()
		{
            // Leaves NeedSave unchanged when no write is possible.
            if (!this.MasterPlayer.CanSaveData)
				return;

			// Delete the file if it already exists
            string fullpath = Path.Combine( this.MasterPlayer.StorageContainer.Path, "singleplayer_cache.dat" );
			if( File.Exists( fullpath ))
				File.Delete( fullpath );

			// Write the file
			FileStream file = File.Open( fullpath, FileMode.CreateNew );
			XmlSerializer xml_serializer = new XmlSerializer( typeof( SingleplayerSaveData ));
			try
			{
				xml_serializer.Serialize( file, this );

				// Cleared once written, so a failed serialize leaves the data to be saved again.
				this.NeedSave = false;
			}
			catch
			{ }
			finally
			{
				file.Close();
				file.Dispose();
			}
		}

		/// <summary>
		/// Must run after deserialization so that later changes to a stage raise NeedSave again.
		/// </summary>
		public void RebindData()
		{
			// Rebind all data
			for( int i = 0; i < this.StageStatistics.Count; i++ )
			{
				this.StageStatistics[ i ].SetParentData( this );
			}
		}

		public static SingleplayerSaveData Load( Player p )
		{
            // Returns empty data bound to the player without touching storage.
            if (!p.CanSaveData)
				return new SingleplayerSaveData( p );

            string fullpath = Path.Combine( p.StorageContainer.Path, "singleplayer_cache.dat" );
			SingleplayerSaveData data;
			try
			{
				// An exception from opening, deserializing or reporting reaches the outer catch,
				// which returns empty data; the inner finally closes the file first.
				if( File.Exists( fullpath ))
				{
					FileStream file = File.Open( fullpath, FileMode.Open );
					try
					{
						XmlSerializer xml_serializer = new XmlSerializer(typeof(SingleplayerSaveData));
						data = (SingleplayerSaveData)xml_serializer.Deserialize(file);
						data.MasterPlayer = p;

						// Rebind all data
						data.RebindData();

						// Report the user's time
						for (int s = 0; s < data.StageStatistics.Count; s++)
							FastestTimeManager.ReportTime(s, p.Name, data.StageStatistics[s].BestTime, p.LocalGamer.IsSignedInToLive);
					}
					finally
					{
						file.Close();
						file.Dispose();
					}
				}
                else
                {
                    Console.WriteLine("Could not find save data file!");
                    data = new SingleplayerSaveData(p);
                }
			}
			catch
			{
				Console.WriteLine( "Failed to desearlize your save data!" );
                data = new SingleplayerSaveData(p);
			}
            return data;
		}
	}
}
