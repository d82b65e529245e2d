/*
 * Serializable event data that adds display strings to GSStaticData<T>: title, description,
 * background and button image names, an info tooltip ID and rules texts. Each is stored in a
 * public field and read through a matching read-only property.
 */
using Core;
using System;
using UnityEngine;

[Serializable]
public class GSEvent<T> : GSStaticData<T> where T : GSStaticData
{
    public string title;
    public string desc;
    public string mainBackgroundImage;
    public string actionButtonImage;
    public string infoTooltipID;
    public string rulesTitleText;
    public string rulesTooltipHeaderText;
    public string rulesTooltipInfoText;

    public string Title { get { return title; } }
    public string Desc { get { return desc; } }
    /// <summary>
    /// Only this property is virtual, so a subclass can return a background other than the stored
    /// field.
    /// </summary>
    public virtual string MainBackgroundImage { get { return mainBackgroundImage; } }
    public string ActionButtonImage { get { return actionButtonImage; } }
    public string InfoTooltipID { get { return infoTooltipID; } }
    public string RulesTitleText { get { return rulesTitleText; } }
    public string RulesTooltipHeaderText { get { return rulesTooltipHeaderText; } }
    public string RulesTooltipInfoText { get { return rulesTooltipInfoText; } }
}
