/*
 * Keeps the local list of quests, stores it as one file, and keeps it in step with the Parse
 * quests that include the current player. LoadQuests restores the file, sets up auto-saving to
 * Parse for each quest and picks the current quest. SetupRefresh then queries Parse after login
 * and once a minute. Each result is merged into the list, quests absent from Parse are dropped,
 * and the file is saved again. QuestController re-analyses statuses after every add or merge.
 */
using System;
using System.Collections.Generic;
using Parse;
using System.Linq;
using UnityEngine;

[Serializable]
public class QuestCollection : SavableModel
{
    /// <summary>
    /// Name of the local file that holds the whole collection, every quest included.
    /// </summary>
    private const string QuestCollectionFilename = "quest-collection";

    public List<QuestModel> Quests;

    private QuestCollection()
    {
        this.Quests = new List<QuestModel>();
    }

    public static QuestCollection LoadQuests()
    {
        // When Load returns null, a fresh empty collection is used and no current quest is chosen.
        var questCollection = ObjectSerializer.Load<QuestCollection>(QuestCollectionFilename);
        if (questCollection == null)
        {
            questCollection = new QuestCollection();
        }
        else
        {
            // All stops at the first quest that fails validation, so the quests after it are not
            // validated.
            if (!questCollection.Quests.All(quest => quest.Validate()))
            {
                Debug.LogWarning("Invalid Quest detected.");
            }

            // All is used as a loop here: the lambda always returns true, so every quest gets
            // auto-saving. The current quest then becomes the first quest whose loaded Status is
            // StartingTomorrow or InProgress, or null if there is none.
            questCollection.Quests.All(quest =>
            {
                quest.SetupAutoSavingToParse();
                return true;
            });

            // Set current quest
            QuestController.CurrentQuest = questCollection.Quests.Find(quest => quest.ShouldBeCurrentQuest());
        }
        return questCollection;
    }

    public void AddQuest(QuestModel newQuest)
    {
        // Auto-saving is set up before the quest joins the list; the collection file is not
        // written here.
        newQuest.SetupAutoSavingToParse();
        this.Quests.Add(newQuest);
        QuestController.AnalyzeQuestStatuses(this);
    }

    /// <summary>
    /// Polling starts only once the Parse login completes. Each completed login subscribes the
    /// per-minute handler afresh, so it runs once a minute however often the user logs in.
    /// </summary>
    public void SetupRefresh()
    {
        LoginController.OnParseLoginComplete += () => 
        {
            this.SearchForQuestsOnParse();
            
            GlobalDispatcher.SharedMonoBehavior.RepeatEveryMinute -= SearchForQuestsOnParse;
            GlobalDispatcher.SharedMonoBehavior.RepeatEveryMinute += SearchForQuestsOnParse;
        };
    }

    public void DisableRefresh()
    {
        GlobalDispatcher.SharedMonoBehavior.RepeatEveryMinute -= SearchForQuestsOnParse;
    }

    public override void Save()
    {
        ObjectSerializer.Save<QuestCollection>(this, QuestCollectionFilename);
    }

    private void SearchForQuestsOnParse()
    {      
        // Until the public user has a Parse id there is nothing to match quests against, so the
        // poll does nothing.
        if (UserModel.CurrentUser.PublicModel.ParseObjectId == null)
        {
            return;
        }
        
        // Matches active quests whose players array holds a pointer to this public user. Including
        // players brings their data along for QuestModel.CopyFromParseObject.
        var currentParseUser = ParseObject.CreateWithoutData<ParsePublicUser>(UserModel.CurrentUser.PublicModel.ParseObjectId);
        var query = new ParseQuery<ParseQuestObject>()
            .WhereEqualTo("players", currentParseUser)
            .WhereEqualTo ("active", true)
            .Include ("players");
        
        query.FindAsync().ContinueWith(questsTask =>
        {            
            // Results are handled on the main thread, where the collection, QuestController and
            // Unity logging are used.
            ParseProcessQueue.QueueOnMainThread(() =>
            {                
                var parseResults = new List<ParseQuestObject>();
                if (questsTask.IsFaulted || questsTask.IsCanceled)
                {
                    // If the user has no quests on Parse, the query will fail. That's normal.
                    foreach (var e in questsTask.Exception.Flatten().InnerExceptions)
                    {
                        // A no-results error is ignored and leaves parseResults empty, so the
                        // import below removes every local quest. Any other error ends the handler
                        // with no import and no save.
                        if (e.Message.Contains(ParseExtraInitialization.QueryHadNoResults))
                        {
                        }
                        else
                        {
                            Debug.LogWarning("Parse query for Quest data failed: " + e.Message);
                            return;
                        } 
                    }
                }
                else if (questsTask.Result != null)
                {
                    foreach (var questObject in questsTask.Result)
                    {
                        parseResults.Add(questObject);
                    }
                }
                ImportParseResults(parseResults);
                // The merged list is written to the local file after each poll that reaches the
                // import.
                this.Save();
            });
        });
    }

	private void ImportParseResults(List<ParseQuestObject> parseResults)
	{
        // First pass: update quests already known by Parse id and append new ones. Example: local
        // A and B with results B and C updates B and adds C; the second pass then removes A.
        foreach (var parseQuest in parseResults)
        {
            var matchingQuest = this.Quests.Find(quest =>
            {
                return quest.ParseObjectId == parseQuest.ObjectId;
            });

            if (matchingQuest != null)
            {
                matchingQuest.CopyFromParseObject(parseQuest);
            }
            else
            {
                var newQuest = new QuestModel();
                newQuest.CopyFromParseObject(parseQuest);
                
                Debug.Log (string.Format ("Importing new Quest data {0} from Parse.", newQuest.ParseObjectId));
                this.Quests.Add (newQuest);
            }
        }

        // Removals are gathered first and done after the loop, because the list cannot change
        // while it is being enumerated. A local quest with no Parse id never matches a result, so
        // it is removed too.
        var questsToDelete = new List<QuestModel>();
        foreach (var quest in this.Quests)
        {
            var matchingParseQuest = parseResults.Find (parseQuest=> 
            { 
                return parseQuest.ObjectId == quest.ParseObjectId; 
            });
            if (matchingParseQuest == null)
            {
                Debug.Log(string.Format("Removing Quest {0} that doesn't exist on Parse.", quest.ParseObjectId));
                questsToDelete.Add(quest);
                // Clearing the current quest keeps it from pointing at a quest that is no longer
                // in the list.
                if (QuestController.CurrentQuest == quest)
                {
                    QuestController.CurrentQuest = null;
                }
            }
        }
        this.Quests.RemoveAll(quest => questsToDelete.Contains(quest));
        QuestController.AnalyzeQuestStatuses(this);
    }
}
