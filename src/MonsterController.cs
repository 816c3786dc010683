using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Parse;

/// <summary>
/// Controller for the user's monster
/// </summary>
public class MonsterController
{
	public static void Initialize()
	{
		// Runs whenever the customizer closes, whatever window comes next. The argument is
		// ignored.
		GlobalDispatcher.ui.customizer.onHidden += UpdateWornItems;
		Closet.OnClosetAssetsFetched += RefreshOwnedAssets;
	}

	public static void InitializeUsersMonster()
	{
		new Assert(UserModel.CurrentUser).IsNotNull();
		MonsterModel loadedMonster = ObjectSerializer.Load<MonsterModel>( MonsterModel.DefaultSerializationFileName );
		if( loadedMonster == null )
		{
			// No monster data to load
			loadedMonster = new MonsterModel();
			// Only a freshly created monster waits for login to pull or push Parse data. A monster
			// loaded from disk is kept as it is.
			LoginController.OnParseLoginComplete += ImportMonsterDataFromParse;
		}

		// Setup Monster Object
		UserModel.CurrentUser.PropertyChanged += (sender, e) =>
		{
			if (e.PropertyName == "Monster" && UserModel.CurrentUser.Monster != null)
			{
				UserModel.CurrentUser.Monster.SetupAutoSaving();
				UserModel.CurrentUser.Monster.SetupAutoSavingToParse();
			}
		};
		// The PropertyChanged handler above must be attached before this assignment, so that
		// setting Monster fires it and turns on local and Parse auto-saving.
		UserModel.CurrentUser.Monster = loadedMonster;
		loadedMonster.User = UserModel.CurrentUser;
	}

	// After login to parse is done, alert Monster Model
	static void ImportMonsterDataFromParse()
	{
		new Assert( LoginController.LoggedInToParse ).IsTrue();
		new Assert( ParseUserObject.GetMyUser() ).IsNotNull();

		// Unsubscribe first, so the import runs once per new monster even if login completes
		// again.
		LoginController.OnParseLoginComplete -= ImportMonsterDataFromParse;

		// Do we have a monster assigned?
		if( ParseUserObject.GetMyUser().CurrentMonster != null && ParseUserObject.GetMyUser().CurrentMonster.ObjectId != null )
		{
			UserModel.CurrentUser.Monster.ParseObjectId = ParseUserObject.GetMyUser().CurrentMonster.ObjectId;
			UserModel.CurrentUser.Monster.ImportDataFromParse();
		}
		else
		{
			// We don't have a monster, but now we're logged in. We must have created it on a "logged out" boot
			// Save it!
			Debug.Log( "Saving new monster to Parse" );
			UserModel.CurrentUser.Monster.SaveToParse();
		}
	}

	private static void UpdateItemsCallback(Task<ParseObject> t)
	{
		
	}

	private static void UpdateWornItems( string otherWindowShow )
	{
		List<string> assetIds = new List<string>();
		foreach(MonsterInventoryItem item in GlobalDispatcher.parse.monsterInventory)
		{
			if (item.isCurrentlyUsed) {
				assetIds.Add(item.itemModel.ObjectId);
			}
		}

		Dictionary<string, object> parameters = new Dictionary<string, object> ();
		parameters.Add ("monsterAssetIds", assetIds);
		ParseCloudController.CloudCallback<ParseObject> callback = UpdateItemsCallback;
		// The server replaces the whole equipped set. An empty list is still sent when nothing is
		// worn.
		ParseCloudController.CallParseWriteController<ParseObject> ("replaceEquippedAssets", parameters, callback, false);
	}

	private static void RefreshOwnedAssets ()
	{
		List<string> assetNames = new List<string>();

		// Go through all owned assets and add in new ones
		foreach (ParseMonsterAsset customizerItem in Closet.CustomizerItems) {
			// Reuses the inventory entry when one exists, so the same asset is never added twice.
			MonsterInventoryItem item = ClosetViewController.CheckInventory(customizerItem.ObjectId);
			// Item doesn't exist in our inventory, create a new one
			if (item == null)
			{
				item = new MonsterInventoryItem();
				item.itemModel = customizerItem;
				GlobalDispatcher.parse.monsterInventory.Add(item);
			}
			// The worn flag is recomputed for existing items too, not only for ones just added.
			item.isCurrentlyUsed = ParseMonsterAsset.IsItemWorn(customizerItem);

			// Add item names to a list for CSc update
			if (item.isCurrentlyUsed) {
				assetNames.Add(item.itemModel.modelName);
			}
		}

		// Update items worn to Client Server Controller for handler-only caching
		if (assetNames.Count > 0)
		{
			// Convert asset list to string
			string[] names = new string[assetNames.Count];
			assetNames.CopyTo(names, 0);
			// Joins the worn names into one string, e.g. ["hat","scarf"] becomes "hat,scarf".
			// Nothing is synced when no item is worn.
			string csv = string.Join(",",names);
			WearMessageHelper.SyncItems(csv);
		}

		// Sync to Closet View
		GlobalDispatcher.ui.customizer.items.onRefreshItems();
	}
}
