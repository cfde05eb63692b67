/*
 * Holds a level's lose conditions and a description text for each; both constructors register a
 * text only for CannotMove.
 */
using System.Collections.Generic;

public class LoseLevelInfo
{
    public Dictionary<LoseCondition, string> loseConditionDescriptions;
    public List<LoseCondition> loseConditions;

    public LoseLevelInfo()
    {
        loseConditionDescriptions = new Dictionary<LoseCondition, string>();
        loseConditionDescriptions.Add(LoseCondition.CannotMove, "No possible moves!");

        loseConditions = new List<LoseCondition>();
    }

    public LoseLevelInfo(List<LoseCondition> loseConditions)
    {
        loseConditionDescriptions = new Dictionary<LoseCondition, string>();
        loseConditionDescriptions.Add(LoseCondition.CannotMove, "No possible moves!");

        // Keeps the caller's list reference rather than a copy.
        this.loseConditions = loseConditions;
    }
}
