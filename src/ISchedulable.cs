/// <summary>
/// Scheduled content exposing display text and images, a settable GSSchedule, seen marking, badge
/// visibility and clicks, notification updates and phase-message creation.
/// </summary>
public interface ISchedulable
{
    string Title { get; }

    string Desc { get; }

    string MainBackgroundImage { get; }

    string ActionButtonImage { get; }

    string InfoTooltipID { get; }

    string RulesTitleText { get; }

    string RulesTooltipHeaderText { get; }

    string RulesTooltipInfoText { get; }

    void MarkSeen();

    GSSchedule schedule { get; set; }

    void BadgeClicked();

    bool BadgeVisible();

    void UpdateNotifications();

    void CreatePhaseMessage();
}
