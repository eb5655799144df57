using DravaVia;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace Uurnog
{
	/// <summary>
	/// Settings of one placed object plus its nested children. Each field's Default constant is the
	/// value that ToString leaves out.
	/// </summary>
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
			// Setting the ID also refreshes spawnableInfo, so the ID must be set through this
			// property.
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

		public const int directionDefault = 1;

		public int direction = 1;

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

		public void ResetToDefault()
		{
			this.price = 0;
			this.spikes = false;
			this.preview = false;
			this.direction = 1;
			this.rotation = 0;
			this.floatA = 0f;
			this.floatB = 0f;
			this.floatC = 0f;
			this.floatD = 0f;
			this.stringA = string.Empty;
			this.cutscene = string.Empty;
			this.onlyDuringCutscene = false;
			this.variation = 0;
			this.hash = 0;
			this.children.Clear();
		}

		public static Configuration Clone(Configuration configuration)
		{
			Configuration configuration2 = new Configuration();
			configuration2.prefabID = configuration.prefabID;
			configuration2.price = configuration.price;
			configuration2.spikes = configuration.spikes;
			configuration2.preview = configuration.preview;
			configuration2.direction = configuration.direction;
			configuration2.rotation = configuration.rotation;
			configuration2.floatA = configuration.floatA;
			configuration2.floatB = configuration.floatB;
			configuration2.floatC = configuration.floatC;
			configuration2.floatD = configuration.floatD;
			configuration2.stringA = configuration.stringA;
			configuration2.cutscene = configuration.cutscene;
			configuration2.onlyDuringCutscene = configuration.onlyDuringCutscene;
			configuration2.variation = configuration.variation;
			configuration2.hash = configuration.hash;
			// Deep copy: the children are cloned recursively, so edits to the clone never reach
			// the source.
			configuration2.children = new List<Configuration>(configuration.children.Count);
			for (int i = 0; i < configuration.children.Count; i++)
			{
				configuration2.children.Add(Configuration.Clone(configuration.children[i]));
			}
			return configuration2;
		}

		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder();
			Configuration.ConfigurationToStringRecursively(this, stringBuilder, 0);
			return stringBuilder.ToString();
		}

		/// <summary>
		/// One key=value line per non-default field, indented by depth. Children are wrapped in "["
		/// and "]" lines. For example, a child with direction -1 gives "[", "\tid=X", "\td=-1",
		/// "]".
		/// </summary>
		private static void ConfigurationToStringRecursively(Configuration configuration, StringBuilder sb, int level)
		{
			string value = new string('\t', level);
			sb.AppendLine(value + "id=" + configuration.prefabID);
			if (configuration.price != 0)
			{
				sb.AppendLine(value + "pr=" + configuration.price.ToString());
			}
			if (configuration.spikes)
			{
				sb.AppendLine(value + "s=" + ((!configuration.spikes) ? "f" : "t"));
			}
			if (configuration.preview)
			{
				sb.AppendLine(value + "p=" + ((!configuration.preview) ? "f" : "t"));
			}
			if (configuration.direction != 1)
			{
				sb.AppendLine(value + "d=" + configuration.direction.ToString());
			}
			if (configuration.rotation != 0)
			{
				sb.AppendLine(value + "r=" + configuration.rotation.ToString());
			}
			if (configuration.floatA != 0f)
			{
				// Floats use the current culture's format, and the parser reads them back the same
				// way.
				sb.AppendLine(value + "fA=" + configuration.floatA.ToString());
			}
			if (configuration.floatB != 0f)
			{
				sb.AppendLine(value + "fB=" + configuration.floatB.ToString());
			}
			if (configuration.floatC != 0f)
			{
				sb.AppendLine(value + "fC=" + configuration.floatC.ToString());
			}
			if (configuration.floatD != 0f)
			{
				sb.AppendLine(value + "fD=" + configuration.floatD.ToString());
			}
			if (configuration.stringA != string.Empty)
			{
				sb.AppendLine(value + "sA=" + configuration.stringA);
			}
			if (configuration.cutscene != string.Empty)
			{
				sb.AppendLine(value + "c=" + configuration.cutscene);
			}
			if (configuration.onlyDuringCutscene)
			{
				sb.AppendLine(value + "oC=" + ((!configuration.onlyDuringCutscene) ? "f" : "t"));
			}
			if (configuration.variation != 0)
			{
				sb.AppendLine(value + "v=" + configuration.variation.ToString());
			}
			if (configuration.hash != 0)
			{
				sb.AppendLine(value + "h=" + configuration.hash.ToString());
			}
			for (int i = 0; i < configuration.children.Count; i++)
			{
				sb.AppendLine(value + "[");
				Configuration.ConfigurationToStringRecursively(configuration.children[i], sb, level + 1);
				sb.AppendLine(value + "]");
			}
		}

		public static Configuration StringToConfiguration(string configurationString)
		{
			StringReader stringReader = new StringReader(configurationString);
			Configuration configuration = new Configuration();
			return Configuration.StringToConfigurationRecursively(stringReader, configuration, true);
		}

		private static Configuration StringToConfigurationRecursively(StringReader sr, Configuration configuration, bool firstIteration)
		{
			string text;
			// Any malformed line, unknown key, unbalanced bracket or value with an extra '=' makes
			// the whole parse return null.
			while ((text = sr.ReadLine()) != null)
			{
				text = text.Trim();
				if (!string.IsNullOrEmpty(text))
				{
					if (text.Contains('='))
					{
						string[] array = text.Split(new char[]
						{
							'='
						});
						if (array.Length != 2)
						{
							return null;
						}
						string text2 = array[0];
						string text3 = array[1];
						// An empty value is rejected, which is why empty strings are simply left
						// out when saving.
						if (text2.Length == 0 || text3.Length == 0)
						{
							return null;
						}
						switch (text2)
						{
						case "id":
							configuration.prefabID = text3;
							continue;
						case "pr":
							if (!int.TryParse(text3, out configuration.price))
							{
								return null;
							}
							continue;
						case "s":
							if (text3 == "f")
							{
								configuration.spikes = false;
							}
							else
							{
								if (!(text3 == "t"))
								{
									return null;
								}
								configuration.spikes = true;
							}
							continue;
						case "p":
							if (text3 == "f")
							{
								configuration.preview = false;
							}
							else
							{
								if (!(text3 == "t"))
								{
									return null;
								}
								configuration.preview = true;
							}
							continue;
						case "d":
							if (!int.TryParse(text3, out configuration.direction))
							{
								return null;
							}
							continue;
						case "r":
							if (!int.TryParse(text3, out configuration.rotation))
							{
								return null;
							}
							continue;
						case "fA":
							if (!float.TryParse(text3, out configuration.floatA))
							{
								return null;
							}
							continue;
						case "fB":
							if (!float.TryParse(text3, out configuration.floatB))
							{
								return null;
							}
							continue;
						case "fC":
							if (!float.TryParse(text3, out configuration.floatC))
							{
								return null;
							}
							continue;
						case "fD":
							if (!float.TryParse(text3, out configuration.floatD))
							{
								return null;
							}
							continue;
						case "sA":
							configuration.stringA = text3;
							continue;
						case "c":
							configuration.cutscene = text3;
							continue;
						case "oC":
							if (text3 == "f")
							{
								configuration.onlyDuringCutscene = false;
							}
							else
							{
								if (!(text3 == "t"))
								{
									return null;
								}
								configuration.onlyDuringCutscene = true;
							}
							continue;
						case "v":
							if (!int.TryParse(text3, out configuration.variation))
							{
								return null;
							}
							continue;
						case "h":
							if (!int.TryParse(text3, out configuration.hash))
							{
								return null;
							}
							continue;
						default:
							return null;
						}
					}
					else if (text == "[")
					{
						Configuration configuration2 = new Configuration();
						configuration2 = Configuration.StringToConfigurationRecursively(sr, configuration2, false);
						if (configuration2 == null)
						{
							return null;
						}
						configuration.children.Add(configuration2);
						continue;
					}
					if (text == "]")
					{
						// A closing bracket at the top level has no matching "[".
						if (firstIteration)
						{
							return null;
						}
						return configuration;
					}
					return null;
				}
			}
			// Running out of input inside a child means the "]" is missing.
			if (!firstIteration)
			{
				return null;
			}
			return configuration;
		}
	}
}
