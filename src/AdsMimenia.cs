/*
 * Abstract MonoBehaviour base for a rewarded-video ad provider. The static entry points forward to
 * the shared protected static instance. ShowRewardVideo wraps the caller's callback so that, when
 * the subclass reports completion, the caller's callback and the static OnVideoShown event both
 * fire through Clocks.Call. Cooldown time and pool size come from expressions over player spending
 * power (S) and level (L). The first filtered settings entry whose masks match the current player
 * supplies those expressions; otherwise the default expressions are used.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Mimenia.SDK;

public abstract class AdsMimenia : MonoBehaviour
{
  /// <summary>
  /// Overrides the default expressions for players whose staying and spending categories both
  /// intersect this entry's masks.
  /// </summary>
  [Serializable]
  private class FilteredAdSettings
  {
    [SerializeField, EnumFlags]
    private PlayerValue.SpendingType spendingMask;

    [EnumFlags, SerializeField]
    private PlayerValue.StayingType stayingMask;

    [ExpressionArgument("S", 0f, "Player spending power")]
    [ExpressionArgument("L", 0f, "Player level")]
    public Expression cooldownTimeExp;

    [ExpressionArgument("L", 0f, "Player level")]
    [ExpressionArgument("S", 0f, "Player spending power")]
    public Expression poolSizeExp;

    /// <summary>
    /// True only when each mask shares at least one flag with the current player's lifetime value,
    /// so an empty mask never matches.
    /// </summary>
    public bool isApplicable => (stayingMask & Player.Current.LifeTimeValue.Staying) != 0 &&
                                (spendingMask & Player.Current.LifeTimeValue.Spending) != 0;
  }

  public delegate void onAdsShowCompleteFull(bool _isOk, string _type, double _value, string _actionID);

  public delegate void onAdsShowCompleteSimple(bool _isOk);

  public static event onAdsShowCompleteFull OnVideoShown;

  [ExpressionArgument("L", 0f, "Player level"), ExpressionArgument("S", 0f, "Player spending power"), SerializeField,
   Header("Настройки по умолчанию")]
  private Expression cooldownTimeExp;

  public int CoolDownTime
  {
    get
    {
      // Find returns the first applicable entry in list order, so earlier entries win when several
      // match.
      var expMatch = filteredSettings.Find(s => s.isApplicable);
      var args = new[]
      {
        new Expression.Arg("S", Player.Current.LifeTimeValue.SpendingPower), new Expression.Arg("L",
          Player.Current.level)
      };
      if (expMatch != null)
        return Mathf.RoundToInt((float) expMatch.cooldownTimeExp.Evaluate(args));
      return Mathf.RoundToInt((float) cooldownTimeExp.Evaluate(args));
    }
  }

  [ExpressionArgument("L", 0f, "Player level"),
   ExpressionArgument("S", 0f, "Player spending power"), SerializeField]
  private Expression poolSizeExp;

  public int PoolSize
  {
    get
    {
      var expMatch = filteredSettings.Find(s => s.isApplicable);
      var args = new[]
      {
        new Expression.Arg("S", Player.Current.LifeTimeValue.SpendingPower), new Expression.Arg("L",
          Player.Current.level)
      };
      if (expMatch != null)
        return Mathf.RoundToInt((float) expMatch.poolSizeExp.Evaluate(args));
      return Mathf.RoundToInt((float) poolSizeExp.Evaluate(args));
    }
  }

  [SerializeField, Header("Настройки с фильтром")]
  private List<FilteredAdSettings> filteredSettings = new List<FilteredAdSettings>();

  protected static AdsMimenia instance;

  public static bool RewardVideoReady()
  {
    return instance.rewardVideoReady();
  }

  protected string lastAction = String.Empty;

  public static void ShowRewardVideo(onAdsShowCompleteSimple pOnAdsShowComplete, string _actionID)
  {
    // The result type and value reported by the provider are forwarded, but the action ID comes
    // from this call's argument, not from the one the provider passes back.
    onAdsShowCompleteFull act = delegate(bool isOk, string type, double value, string action)
    {
      Mimenia.SDK.Tools.Clocks.Call(() =>
      {
        if (pOnAdsShowComplete != null)
          pOnAdsShowComplete(isOk);
        if (OnVideoShown != null)
          OnVideoShown(isOk, type, value, _actionID);
      });
    };
    instance.showRewardVideo(act, _actionID);
  }

  protected abstract bool rewardVideoReady();

  /// <summary>
  /// Records the action ID in lastAction; an override that skips the base call leaves lastAction
  /// unchanged.
  /// </summary>
  protected virtual void showRewardVideo(onAdsShowCompleteFull pOnAdsShowComplete, string _actionID)
  {
    lastAction = _actionID;
  }
}
