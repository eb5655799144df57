/*
 * Converts game progress between the live scene and a JSON file, and writes that file on a
 * background thread. GenerateDataFromScene gathers progress flags, backpack, opened doors, the
 * stack and saveable spawnables into a SaveData; SaveToFile serializes it to bytes, checks that
 * the JSON ends with a closing brace and pushes it on saveStack. SaveThread polls every 50 ms,
 * writes only the newest pushed item, rotates backups and clears saveInProgress.
 * GenerateSaveDataFromFile waits on saveInProgress and loadLock before reading, and
 * CreatePlayObjectsFromData restores the state and respawns objects. Initialize must run first,
 * since it resolves the managers and starts the thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Threading;
using System.Globalization;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using DravaVia;
using Gadgets;

namespace Uurnog {
	public class ProgressSaver: MonoBehaviour {
		/// <summary>
		/// One queued write: the complete serialized JSON bytes and the file path they go to.
		/// </summary>
		public class SaveItem {
			public byte[] data;
			public string path;

			public SaveItem(byte[] data, string path) {
				this.data = data;
				this.path = path;
			}
		}

		/// <summary>
		/// Plain x/y pair so the JSON holds two floats; the implicit conversions let Vector2 values
		/// be assigned in either direction.
		/// </summary>
		[Serializable]
		public struct SVector2 {
			public SVector2(float x, float y) { this.x = x; this.y = y; }
			public static implicit operator SVector2(Vector2 v) { return new SVector2(v.x, v.y); }
			public static implicit operator Vector2(SVector2 v) { return new Vector2(v.x, v.y); }
			public float x;
			public float y;
		}

		[Serializable]
		public class SaveZone {
			public string name;
			public List<SaveSpawnable> saveSpawnables;
		}

		[Serializable]
		public class SaveSpawnable {
			[Multiline(3)]
			public string configurationString;
			public SVector2 position;
			public float angle;
			public bool hasRigidbody;
			public SVector2 velocity;
			public float angularVelocity;
		}

		[Serializable]
		public class SaveDoor {
			public string zone;
			public List<IntVector2> positions = new List<IntVector2>();
		}

		[Serializable]
		public class SaveData {
			/// <summary>
			/// Fixed at four slots; loading copies as many slots as the saved array holds into
			/// progressManager.backpackContent.
			/// </summary>
			public string[] backpackConfigurationStrings = new string[4];
			public int selectedPlayerVariation;
			public bool backpackUnlocked;
			public bool startZoneDiscovered;
			public int numberOfCutscenes;
			public string[] saveStack;
			public List<SaveZone> saveZones = new List<SaveZone>();
			public List<SaveDoor> saveDoors = new List<SaveDoor>();
			public ProgressManager.WatchedCutscene[] watchedCutscenes;
		}

		/// <summary>
		/// Shared by the main-thread read and the serialize step, which run on the Unity thread,
		/// not on SaveThread.
		/// </summary>
		private static readonly JsonSerializer serializer = new JsonSerializer();
		/// <summary>
		/// Time of the last backup rotation; set in Initialize, so the first rotation can happen
		/// only after backupMinutes have passed.
		/// </summary>
		private DateTime lastBackupTime;
		private ModeManager modeManager;
		private ZoneManager zoneManager;
		private ProgressManager progressManager;
		private StackRelayManager stackRelayManager;
		private InitializationManager initializationManager;
		/// <summary>
		/// Only the top item is ever written; older pushes are dropped by SaveThread when it pops.
		/// </summary>
		private Stack<SaveItem> saveStack = new Stack<SaveItem>();
		private bool runSaveThread;
		private Thread saveThread;
		/// <summary>
		/// A rotation happens on a write only when more than this many minutes have passed since
		/// the last one.
		/// </summary>
		public float backupMinutes = 12f;
		/// <summary>
		/// Exceptions from SaveThread are queued here and logged by Update on the main thread.
		/// </summary>
		private Queue<string> errorList = new Queue<string>();
		/// <summary>
		/// Held by SaveThread for a whole write and by GenerateSaveDataFromFile for a whole read,
		/// so a file is never read mid-write.
		/// </summary>
		private object loadLock = new object();
		private object queueLock = new object();
		private object errorLock = new object();
		/// <summary>
		/// Set when an item is pushed and cleared by SaveThread only once the stack is empty after
		/// a write.
		/// </summary>
		private bool saveInProgress;

		public void Initialize() {
			modeManager = Octopus.GetManager<ModeManager>();
			zoneManager = Octopus.GetManager<ZoneManager>();
			progressManager = Octopus.GetManager<ProgressManager>();
			stackRelayManager = Octopus.GetManager<StackRelayManager>();
			initializationManager = Octopus.GetManager<InitializationManager>();
			lastBackupTime = DateTime.Now;
			saveThread = new Thread(SaveThread);
			// Invariant culture keeps any culture-sensitive formatting on the save thread
			// independent of the player's locale.
			saveThread.CurrentUICulture = saveThread.CurrentCulture = CultureInfo.InvariantCulture;
			runSaveThread = true;
			saveThread.Start();
		}

		public SaveData GenerateSaveDataFromFile(string path) {
			Debug.Log("Generating progress save data from file.", this);
			// Polls every 50 ms until the pending write is done, then takes loadLock so a write
			// begun in between still blocks the read.
			using (new Timekeeper("Generate progress save data from file")) {
				// If the saving process is not finished yet...
				while (saveInProgress)
					Thread.Sleep(50); // 20 times per sec

				lock (loadLock) {
					// A missing file returns null, which callers treat as no saved progress.
					if (!File.Exists(path)) {
						Debug.Log("File doesn't exist.", this);
						return null;
					} else {
						using (StreamReader reader = new StreamReader(path, Encoding.GetEncoding("utf-8"))) {
							return (SaveData)serializer.Deserialize(reader, typeof(SaveData));
						}
					}
				}
			}
		}

		public IEnumerator CreatePlayObjectsFromData(SaveData saveData) {
			Debug.Log("Creating PlayObjects from save data.", this);
			using (new Timekeeper("Create PlayObjects from save data")) {
				progressManager.backpackUnlocked = saveData.backpackUnlocked;
				progressManager.startZoneDiscovered = saveData.startZoneDiscovered;
				// Empty or null strings become null slots; others are parsed back into
				// configurations, mirroring the String.Empty written for null slots on save.
				for (int i = 0; i < saveData.backpackConfigurationStrings.Length; i++)
					progressManager.backpackContent[i] = String.IsNullOrEmpty(saveData.backpackConfigurationStrings[i]) ? null : Configuration.StringToConfiguration(saveData.backpackConfigurationStrings[i]);
				progressManager.watchedCutscenes = new List<ProgressManager.WatchedCutscene>(saveData.watchedCutscenes);
				progressManager.numberOfCutscenes = saveData.numberOfCutscenes;

				// Each zone must appear once in saveDoors, since Dictionary.Add throws on a
				// repeated key.
				Dictionary<string, List<IntVector2>> openedDoors = new Dictionary<string, List<IntVector2>>();
				for (int i = 0; i < saveData.saveDoors.Count; i++)
					openedDoors.Add(saveData.saveDoors[i].zone, new List<IntVector2>(saveData.saveDoors[i].positions));
				progressManager.openedDoors = openedDoors;

				// A null stack array leaves the stack relay untouched.
				if (saveData.saveStack != null)
					stackRelayManager.SetStackFromConfigurationStrings(saveData.saveStack);

				// Passing true includes inactive zones, so saved objects can be restored into
				// zones that are currently disabled.
				Zone[] zones = zoneManager.zoneRoot.GetComponentsInChildren<Zone>(true);

				for (int i = 0; i < saveData.saveZones.Count; i++) {
					SaveZone currentSaveZone = saveData.saveZones[i];
					Zone[] matches = zones.Where(d => d.name == currentSaveZone.name).ToArray();
					// A saved zone is restored only when exactly one scene zone has its name; zero
					// or several matches log a warning and skip it.
					if (matches.Length != 1) {
						Debug.LogWarning("Zone/Save mismatch! SaveZone: " + currentSaveZone.name + ", Length: " + matches.Length);
						continue;
					}

					Zone zone = matches[0];

					// Only save rooms are restored, matching GenerateDataFromScene, which records
					// only save rooms.
					if (!zone.isSaveRoom)
						continue;

					// In theory, this is the part where we'll create them.
					using (new Timekeeper("Spawnables")) {
						for (int j = 0; j < currentSaveZone.saveSpawnables.Count; j++) {
							SaveSpawnable currentSaveSpawnable = currentSaveZone.saveSpawnables[j];
							// Post-spawn handling is deferred (triggerPostSpawnNow false), and
							// rotation and velocities are applied right after spawning.
							SpawnableBase spawnable = SpawnableBase.Spawn(Configuration.StringToConfiguration(currentSaveSpawnable.configurationString), zone, currentSaveSpawnable.position, triggerPostSpawnNow: false);
							// The saved angle is a rotation around Z in degrees, the inverse of
							// the Atan2 used on save.
							spawnable.transform.rotation = Quaternion.Euler(0f, 0f, currentSaveSpawnable.angle);
							if (currentSaveSpawnable.hasRigidbody) {
								spawnable.SetVelocity(currentSaveSpawnable.velocity);
								spawnable.SetAngularVelocity(currentSaveSpawnable.angularVelocity);
							}

							// When the mode manager asks for a pause, the coroutine yields a
							// frame, spreading large zones over several frames.
							if (modeManager.PauseCoroutine())
								yield return null;
						}

					}
				}
			}
		}

		/// <summary>
		/// Must run on the main thread because it reads transforms and components.
		/// </summary>
		public SaveData GenerateDataFromScene() {
			Debug.Log("Generating progress save data from scene.", this);
			using (new Timekeeper("Generate progress save data from scene")) {
				SaveData saveData = new SaveData();

				saveData.selectedPlayerVariation = initializationManager.selectedCharacter;
				saveData.backpackUnlocked = progressManager.backpackUnlocked;
				saveData.startZoneDiscovered = progressManager.startZoneDiscovered;
				for (int i = 0; i < progressManager.backpackContent.Length; i++)
					saveData.backpackConfigurationStrings[i] = progressManager.backpackContent[i] == null ? String.Empty : progressManager.backpackContent[i].ToString();
				saveData.watchedCutscenes = progressManager.watchedCutscenes.ToArray();
				saveData.numberOfCutscenes = progressManager.numberOfCutscenes;

				List<SaveDoor> saveDoors = new List<SaveDoor>();
				foreach (KeyValuePair<string, List<IntVector2>> item in progressManager.openedDoors) {
					// Looks up a record for the zone in the list being built, so its positions are
					// merged into that record.
					SaveDoor saveDoor = saveDoors.FirstOrDefault(d => d.zone == item.Key);
					if (saveDoor == null) {
						saveDoor = new SaveDoor();
						saveDoor.zone = item.Key;
					}
					saveDoor.positions.AddRange(item.Value);
					saveDoors.Add(saveDoor);
				}
				saveData.saveDoors = saveDoors;
				saveData.saveStack = stackRelayManager.GetStackAsConfigurationStrings();
				saveData.saveZones = new List<SaveZone>();

				int childCount = zoneManager.zoneRoot.childCount;
				
				// NO MULTITHREADING, this will crash some properties!
				for (int i = 0; i < childCount; i++) {
					// Only direct children of zoneRoot are checked; children without a Zone
					// component are skipped.
					Zone zone = zoneManager.zoneRoot.GetChild(i).GetComponent<Zone>();

					if (zone == null)
						continue;

					if (!zone.isSaveRoom)
						continue;

					SaveZone saveZone = new SaveZone();
					saveZone.name = zone.name;
					// Copies the spawnable collection to an array before iterating it.
					SpawnableBase[] spawnables = zone.spawnables.ToArray();
					saveZone.saveSpawnables = new List<SaveSpawnable>();
					for (int j = 0; j < spawnables.Length; j++) {
						SpawnableBase spawnable = spawnables[j];
						// Objects whose configuration is not marked saveable are left out and so
						// disappear on load.
						if (!spawnable.GetConfiguration().spawnableInfo.saveable)
							continue;

						SaveSpawnable saveSpawnable = new SaveSpawnable();
						saveSpawnable.configurationString = spawnable.GetConfiguration().ToString();
						saveSpawnable.position = (Vector2)spawnable.transform.position;
						// Angle comes from the transform's right vector: a right of (0, 1) gives
						// Atan2(1, 0) = 90 degrees.
						saveSpawnable.angle = Mathf.Atan2(spawnable.transform.right.y, spawnable.transform.right.x) * Mathf.Rad2Deg;

						// Velocities are stored only for objects with a rigidbody; otherwise they
						// stay at zero and are ignored on load.
						saveSpawnable.hasRigidbody = spawnable.HasRigidbody();
						if (saveSpawnable.hasRigidbody) {
							saveSpawnable.velocity = spawnable.GetVelocity();
							saveSpawnable.angularVelocity = spawnable.GetAngularVelocity();
						}

						saveZone.saveSpawnables.Add(saveSpawnable);
					}
					saveData.saveZones.Add(saveZone);
				}
				return saveData;
			}
		}

		/// <summary>
		/// Runs on the caller's thread; only the file write itself is handed to SaveThread.
		/// </summary>
		public void SaveToFile(string path, SaveData saveData, string context) {
			Debug.Log("Saving progress data to file. (" + context + ")", this);
			using (new Timekeeper("Save progress data to file")) {
				using (MemoryStream mem = new MemoryStream()) {
					using (StreamWriter writer = new StreamWriter(mem, Encoding.GetEncoding("utf-8"))) {
						serializer.Serialize(writer, saveData);
						writer.Flush();

						// Flush above ensures the writer's buffered text is in the MemoryStream
						// before its bytes are copied.
						byte[] array = mem.ToArray();
						byte[] tail;

						// Let's clamp the tail just in case the save data is massive
						if (array.Length <= 512)
							tail = array;
						else {
							// Only the last 512 bytes are checked: a 2000-byte save copies bytes
							// 1488 to 1999 into tail.
							tail = new byte[512];
							Array.Copy(array, array.Length - 512, tail, 0, 512);
						}

						// Trailing whitespace is trimmed before the brace check; a failing check
						// logs an error and queues nothing.
						string data = Encoding.GetEncoding("utf-8").GetString(tail);
						// If the data string doesn't end with a close curly brace, then something is horribly wrong and we 
						// cancel the save immediately.
						if (!data.TrimEnd().EndsWith("}"))
							Debug.LogError("Invalid json end: \"" + data + "\"");
						else {
							// Setting the flag and pushing under one lock keeps SaveThread from
							// clearing the flag between the two steps.
							lock (queueLock) {
								// indicate we need a save after this
								saveInProgress = true;
								saveStack.Push(new SaveItem(array, path));
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Loops until runSaveThread is false and no save is pending, so a queued save is still
		/// written after a stop is requested.
		/// </summary>
		private void SaveThread() {
			Debug.Log("Save thread started.");

			// Thread to save the data into a progress file. Does not set up the data itself,
			// that's done from another class's OnUpdate (since the data is saved inside Unity's
			// hierarchy it's what runs better).

			// This thread works by verifying the current save stack.
			// If the stack has a save call, it performs it, else it waits.
			do {
				lock (loadLock) {
					SaveItem currentItem = null;
					lock (queueLock) {
						// If there are entries in the stack
						if (saveStack.Count != 0) {
							// Pops the newest item and discards the rest, so bursts of saves
							// produce a single write of the latest data.
							currentItem = saveStack.Pop();
							// Clear any other item from the stack.
							saveStack.Clear();
						}
					}

					// There is a save to perform
					if (currentItem != null) {
						try {
							// Backups rotate oldest-first: backup1 goes to backup2, then backup0
							// to backup1, then the main file to backup0, so no copy is overwritten
							// before being moved on.
							if ((DateTime.Now - lastBackupTime).TotalMinutes > backupMinutes) {
								lastBackupTime = DateTime.Now;

								// Rotate backups: progress -> backup0 -> backup1 -> backup2
								for (int i = 2; i >= 0; i--) {
									string target = currentItem.path + ".backup" + i;
									// For i = 0 the source is the main save path itself; missing
									// sources are skipped, so early runs produce fewer backups.
									string source = currentItem.path + (i == 0 ? String.Empty : ".backup" + (i - 1));
									if (File.Exists(source))
										File.Copy(source, target, true);
								}
							}
							// FileMode.Create truncates an existing file, so the old contents
							// survive only in the backups.
							using (FileStream stream = new FileStream(currentItem.path, FileMode.Create, FileAccess.Write)) {
								stream.Write(currentItem.data, 0, currentItem.data.Length);
								Debug.Log("Writing file " + currentItem.path + ".");
							}
						} catch (Exception e) {
							// Any failure in rotation or writing is queued instead of thrown, so
							// the thread keeps running.
							lock (errorLock)
								errorList.Enqueue(e.ToString());
						}
					}
					// The flag stays set if a new item was pushed during the write, so the next
					// pass writes it.
					lock (queueLock) {
						if (saveStack.Count == 0)
							saveInProgress = false;

					}
				}

				Thread.Sleep(50); // 20 times per sec
			} while (runSaveThread || saveInProgress);
			Debug.Log("Save thread successfully stopped.");
		}


		/// <summary>
		/// Drains the error queue every frame, logging on the main thread.
		/// </summary>
		private void Update() {
			// Check for errors
			lock (errorLock) {
				while (errorList.Count > 0)
					Debug.LogError(errorList.Dequeue());
			}
		}

		/// <summary>
		/// Blocks the calling thread until pending writes finish, then stops the loop and waits for
		/// the thread to exit.
		/// </summary>
		private void OnDisable() {
			if (saveThread != null) {
				// If a save is in progress we wait for it to finish while also blocking the
				// graphics thread!
				while (saveInProgress)
					Thread.Sleep(50); // 20 times per sec

				// We should also stop the thread now.
				runSaveThread = false;
				saveThread.Join();
			}
		}
	}
}
