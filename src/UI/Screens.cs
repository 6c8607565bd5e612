/*
 * Screens whose only output is log lines: each reads MatchData or GameModule state when it opens
 * or is told to update, then prints it. UIMatchEnd summarises the result, UISystemNotice prints
 * and then empties the queued broadcasts, and UIRoleCenter asks GameModule for role data when it
 * opens and later prints either the role list or a statistic, depending on InfoUpdate.
 */
using message;

public class UIMatch : UIBase
{
    public void StartMatch(int countDown, bool started)
    {
        Debuger.Log(started ? "UIMatch: already started" : "UIMatch: countdown " + countDown);
    }
}

public class UIMatchEnd : UIBase
{
    public override void OnOpen()
    {
        MatchData data = MatchData.Instance;
        Debuger.Log("UIMatchEnd: level " + data.level + " exp " + data.curExp + " +" + data.matchEndrewardExp
            + (data.isLevelUP ? " LEVEL UP" : "") + " MVP " + data.mvpPlayerID
            + " goals " + Goal(data.HomeTeam) + ":" + Goal(data.AwayTeam));
    }

    static int Goal(TeamData team)
    {
        // A team with no statistic counts as 0 goals, so a result with neither statistic reads
        // 0:0.
        return team.teamStatistic == null ? 0 : team.teamStatistic.goal;
    }
}

public class UINewGuide : UIBase
{
}

public class UISystemNotice : UIBase
{
    public override void OnOpen()
    {
        foreach (string text in MatchData.Instance.broadcastList)
        {
            Debuger.Log("UISystemNotice: " + text);
        }
        // Cleared after printing, so the next opening shows only broadcasts that arrived in the
        // meantime.
        MatchData.Instance.broadcastList.Clear();
    }
}

public enum MsgType { ViewRoleList, ViewRoleStatistic }

public class UIRoleCenter : UIBase
{
    public override void OnOpen()
    {
        GameModule.Instance.RequestInitUserCenter();
    }

    public void InfoUpdate(MsgType type)
    {
        if (type == MsgType.ViewRoleList)
        {
            foreach (p_role_info role in GameModule.Instance.m_viewRoleList.role_list)
            {
                Debuger.Log("UIRoleCenter: role " + role.role_id + " " + role.name + " level " + role.level);
            }
        }
        else
        {
            m_view_role_statistic_toc stat = GameModule.Instance.m_viewRoleStatistic;
            Debuger.Log("UIRoleCenter: role " + stat.role_id + " matches " + stat.match_count);
        }
    }
}
