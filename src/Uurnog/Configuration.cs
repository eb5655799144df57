/*
 * Holds an editable spawn description: a prefab ID, a fixed set of typed parameters each paired
 * with a default constant, and a tree of child configurations. ToString writes one key=value line
 * for each non-default field, tab-indented by depth, and wraps each child in lines holding only [
 * and ]. StringToConfiguration reads that text back and returns null on any unknown key, malformed
 * value or unbalanced bracket. Setting prefabID also looks up the matching spawnable info through
 * a SpawnManager fetched on first use. Clone copies the whole tree, so the copy never shares a
 * child list with its source.
 */
using DravaVia;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace Uurnog
{
	public class Configuration
	{
		private SpawnManager spawnManager;

		private string _prefabID;

		public string prefabID
		{
			get
			{
				return this._prefabID;
			}
			// Every assignment refreshes spawnableInfo, so that field stays in step with the ID.
			// The first assignment fetches the SpawnManager from Octopus.
			set
			{
				this._prefabID = value;
				if (this.spawnManager == null)
				{
					this.spawnManager = Octopus.GetManager<SpawnManager>();
				}
				this.spawnableInfo = this.spawnManager.GetSpawnableInfoByPrefabID(this._prefabID);
			}
		}

		public SpawnManager.SpawnableInfo spawnableInfo;

		public const int priceDefault = 0;

		public int price;

		public const bool spikesDefault = false;

		public bool spikes;

		public const bool previewDefault = false;

		public bool preview;

		/// <summary>
		/// This is the only non-zero default, so the field is initialised to it explicitly.
		/// ConfigurationCopBase accepts only -1 and 1 here.
		/// </summary>
		public const int directionDefault = 1;

		public int direction = directionDefault;

		public const int rotationDefault = 0;

		public int rotation;

		public const float floatADefault = 0f;

		public float floatA;

		public const float floatBDefault = 0f;

		public float floatB;

		public const float floatCDefault = 0f;

		public float floatC;

		public const float floatDDefault = 0f;

		public float floatD;

		public const string stringADefault = "";

		public string stringA = string.Empty;

		public const string cutsceneDefault = "";

		public string cutscene = string.Empty;

		public const bool onlyDuringCutsceneDefault = false;

		public bool onlyDuringCutscene;

		public const int variationDefault = 0;

		public int variation;

		public const int hashDefault = 0;

		public int hash;

		public List<Configuration> children = new List<Configuration>();

		/// <summary>
		/// Restores every parameter to its default and empties children. prefabID and spawnableInfo
		/// are left as they were.
		/// </summary>
		public void ResetToDefault()
		{
			this.price = priceDefault;
			this.spikes = false;
			this.preview = false;
			this.direction = directionDefault;
			this.rotation = rotationDefault;
			this.floatA = floatADefault;
			this.floatB = floatBDefault;
			this.floatC = floatCDefault;
			this.floatD = floatDDefault;
			this.stringA = string.Empty;
			this.cutscene = string.Empty;
			this.onlyDuringCutscene = false;
			this.variation = variationDefault;
			this.hash = hashDefault;
			this.children.Clear();
		}

		public static Configuration Clone(Configuration configuration)
		{
			Configuration clone = new Configuration();
			// Goes through the prefabID setter, so the clone does its own spawnableInfo lookup
			// instead of copying the field.
			clone.prefabID = configuration.prefabID;
			clone.price = configuration.price;
			clone.spikes = configuration.spikes;
			clone.preview = configuration.preview;
			clone.direction = configuration.direction;
			clone.rotation = configuration.rotation;
			clone.floatA = configuration.floatA;
			clone.floatB = configuration.floatB;
			clone.floatC = configuration.floatC;
			clone.floatD = configuration.floatD;
			clone.stringA = configuration.stringA;
			clone.cutscene = configuration.cutscene;
			clone.onlyDuringCutscene = configuration.onlyDuringCutscene;
			clone.variation = configuration.variation;
			clone.hash = configuration.hash;
			// A fresh list filled with recursive clones, so editing the clone's tree never touches
			// the source.
			clone.children = new List<Configuration>(configuration.children.Count);
			for (int i = 0; i < configuration.children.Count; i++)
			{
				clone.children.Add(Configuration.Clone(configuration.children[i]));
			}
			return clone;
		}

		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder();
			Configuration.ConfigurationToStringRecursively(this, stringBuilder, 0);
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Fields equal to their defaults are omitted, which the parser tolerates because a new
		/// Configuration already starts at those defaults. Booleans are written only when true, so
		/// their value is always t. Example: a root with price 5 and one child with rotation 2
		/// gives id=..., pr=5, [, then tab-indented id=... and r=2, then ].
		/// </summary>
		private static void ConfigurationToStringRecursively(Configuration configuration, StringBuilder sb, int level)
		{
			string indent = new string('\t', level);
			sb.AppendLine(indent + "id=" + configuration.prefabID);
			if (configuration.price != priceDefault)
			{
				sb.AppendLine(indent + "pr=" + configuration.price.ToString());
			}
			if (configuration.spikes)
			{
				sb.AppendLine(indent + "s=" + ((!configuration.spikes) ? "f" : "t"));
			}
			if (configuration.preview)
			{
				sb.AppendLine(indent + "p=" + ((!configuration.preview) ? "f" : "t"));
			}
			if (configuration.direction != directionDefault)
			{
				sb.AppendLine(indent + "d=" + configuration.direction.ToString());
			}
			if (configuration.rotation != rotationDefault)
			{
				sb.AppendLine(indent + "r=" + configuration.rotation.ToString());
			}
			if (configuration.floatA != floatADefault)
			{
				// float.ToString and the reader's float.TryParse both use the current culture.
				sb.AppendLine(indent + "fA=" + configuration.floatA.ToString());
			}
			if (configuration.floatB != floatBDefault)
			{
				sb.AppendLine(indent + "fB=" + configuration.floatB.ToString());
			}
			if (configuration.floatC != floatCDefault)
			{
				sb.AppendLine(indent + "fC=" + configuration.floatC.ToString());
			}
			if (configuration.floatD != floatDDefault)
			{
				sb.AppendLine(indent + "fD=" + configuration.floatD.ToString());
			}
			if (configuration.stringA != string.Empty)
			{
				// The reader splits each line on '=' and requires exactly two parts, so a value
				// can be read back only if it holds neither '=' nor a line break.
				sb.AppendLine(indent + "sA=" + configuration.stringA);
			}
			if (configuration.cutscene != string.Empty)
			{
				sb.AppendLine(indent + "c=" + configuration.cutscene);
			}
			if (configuration.onlyDuringCutscene)
			{
				sb.AppendLine(indent + "oC=" + ((!configuration.onlyDuringCutscene) ? "f" : "t"));
			}
			if (configuration.variation != variationDefault)
			{
				sb.AppendLine(indent + "v=" + configuration.variation.ToString());
			}
			if (configuration.hash != hashDefault)
			{
				sb.AppendLine(indent + "h=" + configuration.hash.ToString());
			}
			for (int i = 0; i < configuration.children.Count; i++)
			{
				sb.AppendLine(indent + "[");
				Configuration.ConfigurationToStringRecursively(configuration.children[i], sb, level + 1);
				sb.AppendLine(indent + "]");
			}
		}

		/// <summary>
		/// Reports malformed input by returning null instead of throwing. The root is parsed with
		/// firstIteration true, so it must run to the end of the text and must not meet an
		/// unmatched ].
		/// </summary>
		public static Configuration StringToConfiguration(string configurationString)
		{
			StringReader stringReader = new StringReader(configurationString);
			Configuration configuration = new Configuration();
			return Configuration.StringToConfigurationRecursively(stringReader, configuration, true);
		}

		/// <summary>
		/// Reads lines from the shared reader until this level's closing ] (for a child) or the end
		/// of the text (for the root). Each [ recurses with a fresh child that consumes lines up to
		/// its own ], so nesting follows bracket depth. Example: id=a, [, id=b, ] gives root a with
		/// child b. Without the final ], the child reaches the end of the text and the whole parse
		/// returns null.
		/// </summary>
		private static Configuration StringToConfigurationRecursively(StringReader sr, Configuration configuration, bool firstIteration)
		{
			string text;
			while ((text = sr.ReadLine()) != null)
			{
				text = text.Trim();
				// Trim removes the indentation tabs, so depth comes from the brackets alone and
				// blank lines are skipped.
				if (!string.IsNullOrEmpty(text))
				{
					if (text.Contains('='))
					{
						string[] parts = text.Split(new char[]
						{
							'='
						});
						// A line such as id=x=y splits into three parts and fails the parse.
						if (parts.Length != 2)
						{
							return null;
						}
						string key = parts[0];
						string value = parts[1];
						// An empty value such as sA= is rejected, which matches the writer
						// omitting empty strings.
						if (key.Length == 0 || value.Length == 0)
						{
							return null;
						}
						// A repeated key overwrites the earlier value. Each recognised key
						// continues on to the next line.
						switch (key)
						{
						case "id":
							configuration.prefabID = value;
							continue;
						case "pr":
							// TryParse writes into the field even when it fails, but the whole
							// result is discarded by returning null.
							if (!int.TryParse(value, out configuration.price))
							{
								return null;
							}
							continue;
						case "s":
							if (value == "f")
							{
								configuration.spikes = false;
							}
							else
							{
								if (!(value == "t"))
								{
									return null;
								}
								configuration.spikes = true;
							}
							continue;
						case "p":
							if (value == "f")
							{
								configuration.preview = false;
							}
							else
							{
								if (!(value == "t"))
								{
									return null;
								}
								configuration.preview = true;
							}
							continue;
						case "d":
							if (!int.TryParse(value, out configuration.direction))
							{
								return null;
							}
							continue;
						case "r":
							if (!int.TryParse(value, out configuration.rotation))
							{
								return null;
							}
							continue;
						case "fA":
							if (!float.TryParse(value, out configuration.floatA))
							{
								return null;
							}
							continue;
						case "fB":
							if (!float.TryParse(value, out configuration.floatB))
							{
								return null;
							}
							continue;
						case "fC":
							if (!float.TryParse(value, out configuration.floatC))
							{
								return null;
							}
							continue;
						case "fD":
							if (!float.TryParse(value, out configuration.floatD))
							{
								return null;
							}
							continue;
						case "sA":
							configuration.stringA = value;
							continue;
						case "c":
							configuration.cutscene = value;
							continue;
						case "oC":
							if (value == "f")
							{
								configuration.onlyDuringCutscene = false;
							}
							else
							{
								if (!(value == "t"))
								{
									return null;
								}
								configuration.onlyDuringCutscene = true;
							}
							continue;
						case "v":
							if (!int.TryParse(value, out configuration.variation))
							{
								return null;
							}
							continue;
						case "h":
							if (!int.TryParse(value, out configuration.hash))
							{
								return null;
							}
							continue;
						// One unknown key fails the entire parse, children and parents included.
						default:
							return null;
						}
					}
					else if (text == "[")
					{
						Configuration child = new Configuration();
						child = Configuration.StringToConfigurationRecursively(sr, child, false);
						if (child == null)
						{
							return null;
						}
						configuration.children.Add(child);
						continue;
					}
					if (text == "]")
					{
						// A ] at root level has no matching [.
						if (firstIteration)
						{
							return null;
						}
						return configuration;
					}
					// Any other line without '=' is invalid.
					return null;
				}
			}
			// Reaching the end of the text inside a child means its ] is missing.
			if (!firstIteration)
			{
				return null;
			}
			return configuration;
		}
	}
}
