/*
 * Creates, lists and reads save game files below SaveGamePath, all with the same extension. Every
 * write goes through SaveSavegame, which serialises the current map state from the game, fills the
 * descriptor from that fresh node and writes the document to the descriptor's filename. The named,
 * internal, auto and quick variants differ only in how they build that filename and name. Reading
 * goes through loadSavegameDescriptor, which turns a file back into a descriptor with the same
 * FillDescriptor step. Autosaves rotate through a fixed number of slots, tracked by a counter that
 * is initialised lazily from the files on disk.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Maps;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Utils;

namespace GalsaNia.BW.Game.Core.Gamestate
{
	public class SaveGameManager
	{
		public string SaveGamePath { get; set; }

		private ResourceManager _resourceManager;
		private GameInstance _game;
		private string _saveGameFileExtension = ".bwg";

		public SaveGameManager(ResourceManager resourceManager, GameInstance game)
		{
			_resourceManager = resourceManager;
			_game = game;
		}


		public SaveGameDescriptor GetInternalSavegame(string filename)
		{
			// Internal saves live in an "internal" subfolder. The method returns null when the
			// file is absent rather than throwing.
			filename = SaveGamePath + "/internal/" + filename + _saveGameFileExtension;

			if (File.Exists(filename)) {
				return loadSavegameDescriptor(filename);
			}

			return null;
		}

		public SaveGameDescriptor[] GetSavegames()
		{
			List<SaveGameDescriptor> descriptors = new List<SaveGameDescriptor>();
			string saveGamePath = SaveGamePath;
			if (Directory.Exists(saveGamePath)) {
				// GetFiles searches only the top directory, so internal and campaign saves in
				// subfolders are not listed.
				string[] files = Directory.GetFiles(saveGamePath, "*" + _saveGameFileExtension);
				foreach (string file in files) {
					SaveGameDescriptor descriptor = loadSavegameDescriptor(file);
					if (descriptor != null) {
						descriptors.Add(descriptor);
					}
				}
			}
			// Newest first. Files without a date attribute carry DateTime's default value and sort
			// last.
			return descriptors.OrderByDescending(desc => desc.Date).ToArray();
		}

		/// <summary>
		/// Keeps the whole savegame node as the game state. Players are read only when the
		/// processor node exists; otherwise Players keeps whatever value it had.
		/// </summary>
		public void FillDescriptor(GameDescriptor descriptor, IGraphSerializer saveGameNode)
		{
			descriptor.GameState = saveGameNode;
			var processorNode = saveGameNode.GetChildNode("map/state/processor");
			if (processorNode != null) {
				descriptor.Players = GameProcessor.LoadPlayers(processorNode);
			}
		}

		/// <summary>
		/// The caller must set descriptor.Filename. The same descriptor object is updated and
		/// returned.
		/// </summary>
		public SaveGameDescriptor SaveSavegame(string name, SaveGameDescriptor descriptor, bool overwrite=false)
		{
			var doc = _resourceManager.GetSerializer("battleworldsdata");
			var saveGameNode = doc.CreateChildNode("savegame");
			var mapNode = saveGameNode.CreateChildNode("map");
			// Map state is written before FillDescriptor so that the players it reads come from
			// the state just saved.
			_game.SaveMapState(mapNode);
			
			FillDescriptor(descriptor, saveGameNode);
			descriptor.Date = DateTime.Now;

			saveGameNode.SetAttribute("name", name);
			saveGameNode.SetAttribute("gameversion", GameApplication.Version);
			saveGameNode.SetAttribute("date", descriptor.Date);
			saveGameNode.SetAttribute("campaignId", GameApplication.Instance.StateHandler.CampaignId);
			saveGameNode.SetAttribute("campaignNodeId", GameApplication.Instance.StateHandler.CampaignNodeId);
			saveGameNode.SetAttribute("mapGuid", GameApplication.Instance.StateHandler.MapGuid.ToString());

			var xml = doc.GetAsString();

			var filename = descriptor.Filename;
			descriptor.Name = name;

			var saveGamePath =  SaveGamePath;
			if (!Directory.Exists(saveGamePath)) {
				Directory.CreateDirectory(saveGamePath);
			}
			
			_resourceManager.WriteFileContents(filename, xml);
			return descriptor;
		}

		public SaveGameDescriptor CreateInternalSavegame(string name)
		{
			var saveGamePath = Path.Combine(SaveGamePath, "internal");
			if (!Directory.Exists(saveGamePath)) {
				Directory.CreateDirectory(saveGamePath);
			}
			var filename = Path.Combine(saveGamePath, name + _saveGameFileExtension);
			Logger.Log("Saving to " + filename, LogLevel.Log);
			var descriptor = new SaveGameDescriptor();
			descriptor.Filename = filename;
			
			return SaveSavegame(name, descriptor);
		}

		public SaveGameDescriptor CreateSavegame(string name)
		{
			var filename = GetFileName(name);
			SaveGameDescriptor descriptor = new SaveGameDescriptor();
			descriptor.Filename = filename;
			descriptor.Date = DateTime.Now;
			return SaveSavegame(name, descriptor);
		}

		/// <summary>
		/// Returns the first free path from savegame1 to savegame99. When all 99 files exist it
		/// returns null.
		/// </summary>
		private string GetFileName(string name)
		{
			string suggestion;

			for (int i = 1; i < 100; i++) {
				suggestion = SaveGamePath + "/" + "savegame" + i + _saveGameFileExtension;

				if (!File.Exists(suggestion)) {
					return suggestion;
				}
			}

			return null;
		}

		/// <summary>
		/// Missing attributes fall back to defaults: a null name, the default date, and -1 for both
		/// campaign ids.
		/// </summary>
		private SaveGameDescriptor loadSavegameDescriptor(string filename)
		{
            var doc = _resourceManager.GetFileAsSerializer(filename, "battleworldsdata");
            var descriptor = new SaveGameDescriptor();
            descriptor.Filename = filename;
            var saveGameNode = doc.GetChildNode("savegame");
            descriptor.Name = saveGameNode.GetAttribute<string>("name", null);
			descriptor.Date = saveGameNode.GetAttribute<DateTime>("date", default(DateTime));
			descriptor.CampaignId = saveGameNode.GetAttribute<int>("campaignId", -1);
			descriptor.CampaignNodeId = saveGameNode.GetAttribute<int>("campaignNodeId", -1);
			
			var mapGuid = Guid.Empty;
			if (saveGameNode.HasAttribute("mapGuid")) {
				var mapGuidStr = saveGameNode.GetAttribute("mapGuid", "");
				// A malformed GUID is ignored and the map GUID stays Guid.Empty, the same as when
				// the attribute is missing.
				try {
					mapGuid = new Guid(mapGuidStr);
				} catch {}
			}
			descriptor.MapGuid = mapGuid;

            FillDescriptor(descriptor, saveGameNode);

			return descriptor;
		}

		/// <summary>
		/// _currentAutosave is the next slot to write and cycles from 0 to _maxAutosaves - 1.
		/// </summary>
		private int _currentAutosave = 0;
		private int _maxAutosaves = 2;
		private bool _autoSaveInitialized = false;

		public void CreateAutoSave()
		{
			if (!_autoSaveInitialized) {
				initializeAutoSave();
			}

			// With two slots this writes autosave_00 named "Autosave 1", then autosave_01 named
			// "Autosave 2", then wraps back to slot 0.
			var filename = "autosave_" + _currentAutosave.ToString("D2");
			var name = "Autosave " + (_currentAutosave + 1);
			var filepath = Path.Combine(SaveGamePath, filename + _saveGameFileExtension);
			var descriptor = new SaveGameDescriptor();
			descriptor.Filename = filepath;
			descriptor.Name = name;

			_currentAutosave++;
			if (_currentAutosave >= _maxAutosaves) {
				_currentAutosave = 0;
			}
			SaveSavegame(name, descriptor);
		}

		/// <summary>
		/// Picks the first slot whose file is missing, or the first slot written earlier than the
		/// slot before it, which is where the rotation stopped. Example: autosave_00 written at
		/// 10:00 and autosave_01 at 09:00 gives slot 1. If the times rise through all slots, the
		/// counter stays 0.
		/// </summary>
		private void initializeAutoSave()
		{
			DateTime oldestDate = new DateTime(0);

			for (int i = 0; i < _maxAutosaves; i++) {
				var filepath = SaveGamePath + "/autosave_" + i.ToString("D2") + _saveGameFileExtension;

				if (!File.Exists(filepath)) {
					_currentAutosave = i;
					break;
				}

				var date = File.GetLastWriteTime(filepath);
				if (date < oldestDate) {
					_currentAutosave = i;
					break;
				}
				oldestDate = date;
			}
			_autoSaveInitialized = true;
		}

		/// <summary>
		/// Every call overwrites the single quicksave file.
		/// </summary>
		public void CreateQuicksave()
		{
			string filename = "quicksave";
			var name = "Quicksave";
			var filepath = Path.Combine(SaveGamePath, filename + _saveGameFileExtension);
			var descriptor = new SaveGameDescriptor();
			descriptor.Filename = filepath;
			descriptor.Name = "Quicksave";
			SaveSavegame(name, descriptor);
		}

		public SaveGameDescriptor LoadQuicksave()
		{
			var filename = "quicksave";

			var filepath = Path.Combine(SaveGamePath, filename + _saveGameFileExtension);
			if (File.Exists(filepath)) {
				SaveGameDescriptor descriptor = loadSavegameDescriptor(filepath);
				return descriptor;
			}

			return null;
		}

		/// <summary>
		/// Campaign saves are keyed by campaign id in a campaigns subfolder. Returns null when no
		/// such file exists.
		/// </summary>
		internal SaveGameDescriptor GetCampaignSaveGame(int id)
		{
			var path = SaveGamePath + "/campaigns/" + "campaign_" + id + _saveGameFileExtension;

			if (!File.Exists(path)) {
				return null;
			}

			return loadSavegameDescriptor(path);
		}
	}
}
