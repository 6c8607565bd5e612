/*
 * Scene and presentation hooks whose only visible effect is a log line. GoMatch logs and then
 * calls onEnterMatchOK right away, within the same call. NewGuideMgr chooses the default or the
 * new-guide mode from GameData.NewGuideIndex and opens the guide screen for the new-guide mode.
 */
using System;
using message;

/// <summary>Loads scenes; there is no engine scene here, so a load is a log line.</summary>
public class SceneMgr : Singleton<SceneMgr>
{
    public Action onEnterMatchOK;

    public void GoMatch()
    {
        Debuger.Log("LoadScene Match");
        if (onEnterMatchOK != null)
        {
            onEnterMatchOK();
        }
    }
}

public class MatchScene : Singleton<MatchScene>
{
    public void UpdateSector(int playerId)
    {
        Debuger.Log("MatchScene UpdateSector " + playerId);
    }
}

public class OutMatchManager : Singleton<OutMatchManager>
{
    public void PlayGoalCut(m_cutscenes_toc cut)
    {
        Debuger.Log("PlayGoalCut " + cut.type);
    }
}

public class NewGuideMgr
{
    public void CheckNewGuideFinish()
    {
        // An index of 0 gives Default; any other value, negative ones included, gives NewGuide.
        if (GameData.Instance.NewGuideIndex == 0)
        {
            GameModule.Instance.gameModeDetail = GameModeDetail.Default;
        }
        else
        {
            GameModule.Instance.gameModeDetail = GameModeDetail.NewGuide;
            UIManager.instance.OpenUI<UINewGuide>();
        }
    }
}
