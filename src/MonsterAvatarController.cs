using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Parse;


/// <summary>
/// Shows the creature body picked for the current model, turns on worn accessories and hides the
/// body meshes they replace.
/// </summary>
public class MonsterAvatarController : MonoBehaviour {

	public GameObject Shadow;
	public GameObject HandheldItem;
	public GameObject Screen;
	public Closet MonsterCloset;
	public MonsterMoodController moodController;

	/// <summary>
	/// Static, so one avatar is shared by every instance of this controller and outlives a model
	/// switch until it is destroyed here.
	/// </summary>
	public static GameObject InstantiatedAvatar;
	public Animator MonsterAnimator;
    private Dictionary<string, GameObject> MonsterParts;

	public Action NewMonsterSpawned;

    // Use this for initialization
    void Start () {
		// Subscribed before the first build, so refresh requests that arrive later reach this
		// avatar too.
		GlobalDispatcher.monster.to.doRefreshParts += OnRefreshMonsterParts;

		InitializeMonsterAvatar ();
    }

	void InitializeMonsterAvatar() {
		if (UserModel.CurrentUser.Monster != null ) {
			// we should always have this.
			ApplyAvatarModel(UserModel.CurrentUser.Monster.Model);

			// once we have applied the model its always safe to do this.
			OnRefreshMonsterParts();
		} else {
			Debug.LogError("Trying to initialize monster avatar before we have data!");
		}

		// Runs even when no monster data exists; it only logs when no handheld item has been
		// found.
		HideApple();
	}

	/// <summary>
	/// Instantiates the avatar. 
	/// </summary>
	/// <param name="AvatarPrefab">Avatar prefab.</param>
	public void InstantiateAvatar(GameObject AvatarPrefab) {

		// don't instantiate if we have already, unless we plan on switching models, in which case destroy the old one.
		if ( InstantiatedAvatar != null && InstantiatedAvatar.name.StartsWith(AvatarPrefab.name)  ) {
			Debug.Log("We already have " + AvatarPrefab.name + " instantiated.");
			return;
		} 

		// Worn items are parented to the old avatar, so their instances are destroyed and cleared
		// here; the next refresh then builds them again on the new body.
		DestroyAvatarAndAttachments ();

		InstantiatedAvatar = Instantiate (AvatarPrefab);

		InstantiatedAvatar.transform.SetParent (transform);
		InstantiatedAvatar.transform.localPosition = Vector3.zero;
		InstantiatedAvatar.transform.localRotation = Quaternion.identity;	

		// Every avatar is scaled to five times its prefab size inside this controller.
		InstantiatedAvatar.transform.localScale = (Vector3.one * 5);

		// The mood controller is pointed at the new avatar's animator before it starts, because
		// starting it sets the Mood parameter right away.
		moodController.animator = InstantiatedAvatar.gameObject.GetComponent<Animator>();
		MonsterAnimator = moodController.animator;

		moodController.StartMonsterMoodController();

		// "Tutorial" is false only for an amoeba whose tutorial is not finished; every other case
		// sets it to true.
		if (UserModel.CurrentUser.Monster.Model == EvolutionController.MonsterModel.AMOEBA && UserModel.CurrentUser.TutorialCheckpoint != TutorialController.Checkpoint.DONE){
            MonsterAnimator.SetBool("Tutorial", false);
        }
		else{
            MonsterAnimator.SetBool("Tutorial", true);	
		}

        // The handheld item and the parts are looked up on the new avatar alone, as the old one
        // stays in the scene until the end of the frame; the shadow is searched in the whole scene.
        Transform handheld = InstantiatedAvatar.GetComponentsInChildren<Transform>().FirstOrDefault(t => t.name == "applemodel:pCube3");
        HandheldItem = handheld != null ? handheld.gameObject : null;
        Shadow = GameObject.Find("Shadow");
		HideApple ();

		 // get the monster body parts
        MonsterParts = new Dictionary<string, GameObject>();
		Transform partsContainer = InstantiatedAvatar.GetComponentsInChildren<Transform>().FirstOrDefault(t => t.name == "alf_mesh");
		if (partsContainer == null)
		{
			Debug.Log("No parts container found on this avatar!");
		}
		else
		{
			for (int i = 0; i < partsContainer.transform.childCount; i++)
			{
				// Child names become keys, and Add throws on a duplicate, so the child names under
				// "alf_mesh" must be unique.
				MonsterParts.Add (partsContainer.transform.GetChild (i).name, partsContainer.transform.GetChild (i).gameObject);
			}
		}

		// The behaviour states run on the new avatar's animator.
		GetComponent<MonsterStateController>().animator = MonsterAnimator;
		GetComponent<MonsterStateController>().StartMonsterStateMachine();

		// Listeners are told only after the animator, handheld item and part map are ready.
		if (NewMonsterSpawned != null) NewMonsterSpawned();
	}

	void DestroyAvatarAndAttachments() {

        // Destroy previous attachments
	    if (InstantiatedAvatar != null) {
			foreach (MonsterInventoryItem item in GlobalDispatcher.parse.monsterInventory) {
				if (item.instantiatedAsset != null) {
					Destroy (item.instantiatedAsset);
					item.instantiatedAsset = null;
				}
			}				
			Destroy (InstantiatedAvatar);
		}		
	}

	void ShowApple() {
		if (HandheldItem != null)
		{
			HandheldItem.SetActive(true);
		}
	}

	void HideApple()
	{
		if (HandheldItem != null)
		{
			HandheldItem.SetActive(false);
		}
		else
		{
			Debug.LogError("No handheld item!");
		}
	}

	void OnShowShadow() {
		if (Shadow != null) {
			Shadow.SetActive (true);
		}
	}

	void OnHideShadow() {
		if (Shadow != null) {
			Shadow.SetActive (false);
		}
	}
	
	void OnTransformFromAmoeba(){
		Dictionary<string, object> propDict = new Dictionary<string, object>();
        propDict.Add("MonsterAgeInDays", UserModel.CurrentUser.Monster.Age);
        Mixpanel.SendEvent("total_days_as_an_amoeba", propDict);
	}

	/// <summary>
	/// Timing is 1 s before the Evolve trigger, 6 s before the new model is swapped in, then 1 s
	/// between the two tutorial dialogs.
	/// </summary>
	public IEnumerator TransformAvatar(EvolutionController.MonsterModel monsterModel)
    {
        yield return new WaitForSeconds(1);
        
        // The analytics event is sent when the model is MINI at this point, before the swap.
        if (UserModel.CurrentUser.Monster.Model == EvolutionController.MonsterModel.MINI){
        	OnTransformFromAmoeba();
        }

		MonsterAnimator.SetTrigger("Evolve");
        Screen.SetActive(true);
		yield return new WaitForSeconds(6);
		ApplyAvatarModel(monsterModel);
		SA_Singleton<DialogController>.instance.ShowDialogForID("moodtutorial00", string.Empty);
		yield return new WaitForSeconds(1);
		SA_Singleton<DialogController>.instance.ShowDialogForID("moodtutorial01", string.Empty);
    }

    public void ApplyAvatarModel()
    {
        if (UserModel.CurrentUser.Monster != null)
        {
            ApplyAvatarModel(UserModel.CurrentUser.Monster.Model);
        }
    }

	/// <summary>
	/// Applies the avatar model and all the stuff on it.
	/// </summary>
	/// <param name="monsterModel">Monster model.</param>
	public void ApplyAvatarModel(EvolutionController.MonsterModel monsterModel) {

        // is 'mini', 'judge', etc. available?
		if (MonsterCloset.GetAvatar (monsterModel)!=null) {
			InstantiateAvatar(MonsterCloset.GetAvatar (monsterModel));
			// Attachments are refreshed at the end of the frame, so the new avatar's objects are
			// set up before the refresh runs.
			StartCoroutine(ReattachAttachments());
		} else {
			Debug.LogWarning(string.Format("Cannot apply avatar model ({0}): model not found in Closet", monsterModel));
		}
	}
		
	IEnumerator ReattachAttachments() {
		yield return new WaitForEndOfFrame ();
		OnRefreshMonsterParts ();
	}

	/// <summary>
	/// Removes all monster inventory items from monsterInventory list that are 'preview'
	/// </summary>
	void OnRemovePreviewParts() {
		List<MonsterInventoryItem> removedItems = new List<MonsterInventoryItem>();
		// Matches are collected first and removed afterwards, because removing from the list while
		// iterating over it would throw.
		foreach (MonsterInventoryItem item in GlobalDispatcher.parse.monsterInventory) {
			if (item.isPreview) {
				Destroy(item.instantiatedAsset);
				removedItems.Add(item);
			}	
		}	

		foreach (MonsterInventoryItem item in removedItems) {
			GlobalDispatcher.parse.monsterInventory.Remove(item);
		}

		// The customizer list is rebuilt so removed preview items stop showing in it.
		GlobalDispatcher.ui.customizer.items.onRefreshItems.Invoke();
	}

	/// <summary>
	/// Re-applies the current monster model.
	/// </summary>
	void ReapplyMonsterModel() {
		if( UserModel.CurrentUser.Monster != null ) {
			// we should always have this.
			ApplyAvatarModel(UserModel.CurrentUser.Monster.Model);
		} else {
			Debug.LogWarning("Attempting to refresh parts before data is avaialble.");
			return;
		}
	}

	void OnRefreshMonsterParts() {

		// ignore the request if the monster doesn't actually exist
		if (InstantiatedAvatar == null) {
			Debug.LogWarning("Attempting to refresh parts on unspawned monster!");
			return;
		}

		// show all the parts
		foreach (KeyValuePair<string, GameObject> meshPair in MonsterParts) {
			if(meshPair.Value != null) {
				meshPair.Value.SetActive(true);
			}
        }

        //sync hats to multiplayer
        List<string> items = new List<string>();

		// loop through monster parts and hide the ones that correspond to items in our current inventory
		foreach (MonsterInventoryItem item in GlobalDispatcher.parse.monsterInventory) {

            // we are only interested in wearables
			if (item.itemModel.IsItemWearable()) {

                //instantiate if it's not null
                //never do this again until refresh, eh? we don't need to instantiate every time we see this... just once.
                if (item.instantiatedAsset == null)
                {
                    if (Closet.ItemNameToGameObjectMap.ContainsKey(item.itemModel.modelName)){
                        GameObject newHat = Instantiate(Closet.ItemNameToGameObjectMap[item.itemModel.modelName]);
    			        newHat.transform.parent = InstantiatedAvatar.transform;
    			        item.instantiatedAsset = newHat;
                    }
					else{
						Debug.LogWarning("WARNING!: tried to instantiate a inventory item that we dont have a prefab for" + item.itemModel.modelName);
						continue;					
					}
                }

                // Items that are owned but not worn keep their instance and are only switched off.
                item.instantiatedAsset.SetActive(item.isCurrentlyUsed);

                if (item.isCurrentlyUsed)
                {
					//add to list for multiplayer
					items.Add(item.itemModel.modelName);

                    if (item.itemModel.replacesMesh != null && MonsterParts.ContainsKey(item.itemModel.replacesMesh))
                    {
                        Renderer hatRenderer = item.instantiatedAsset.GetComponent<Renderer>();

                        // The replaced mesh's texture is copied onto the item's first material
                        // only when the item has more than one material.
                        if (hatRenderer.materials.Length > 1)
                        {
                            // Apply the textures of replaced mesh to the hat mesh only if there are more than one material.
                            item.instantiatedAsset.GetComponent<Renderer>().materials[0].mainTexture = MonsterParts[item.itemModel.replacesMesh].GetComponent<Renderer>().material.mainTexture;
                        }

                        if (MonsterParts[item.itemModel.replacesMesh] != null)
                        {
                            MonsterParts[item.itemModel.replacesMesh].SetActive(false);
                        }
                    }
                }
			}

            // This sits inside the item loop, so the growing list is sent once per wearable item.
            // An empty list is sent too, so taking off the last item clears it on the other side.
            // sync items to multiplayer
            string[] itemNames = new string[items.Count];
            items.CopyTo(itemNames, 0);

            string csv = string.Join(",", itemNames);
            WearMessageHelper.SyncItems(csv);
		}
	}
		

}
