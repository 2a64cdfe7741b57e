/*
 * Opens a received gift link in two stages. Init reads the link's query parameters, checks its
 * version, colors the wrapping and shows the gift dialog. OnOpenGiftClick then runs LoadGiftCR,
 * which builds the slime from the "d" parameter and the label Init kept, so it depends on Init
 * having run first. Either stage reverts to the saved slime and shows a notification on failure.
 * isActive records whether the gift activity is running, and OnFinalize, which is registered with
 * slimer, ends it.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

// Control flow:
//   Slimer.ActivateSlimeFromUri() -> Init() -> OnOpenGiftClick() -> OnClose()

// Controller for GiftRecievePanel.
public class GiftReciever : MonoBehaviour {
  Slimer slimer;
  GameObject MainPanel;

  Color boxColor;
  Color ribbonColor;
  bool isActive;
  string label;
  /// <summary>
  /// Query parameters of the gift URL, set by Init and read again by LoadGiftCR for the "d" slime
  /// data.
  /// </summary>
  Dictionary<string, string> query;

  void Awake() {
    Transform canvasTrans = GameObject.Find("Canvas").transform;
    MainPanel = GameUtils.FindDeepChild(canvasTrans, "GiftRecievePanel").gameObject;
    MainPanel.SetActive(false);
  }


  void Start() {
    slimer = GetComponent<Slimer>();
    slimer.RegisterActivityFinalization(OnFinalize);
  }


  // Internal


  public void Init(Uri url) {
    // Reset first so the error notification in the catch only adds a label once "l" has been read.
    label = string.Empty;

    try {
      query = GameUtils.GetUriQueryParams(url);

      var ver = SlimeStorage.StrToVer(query["v"]);
      // Links older than version 2.1.0 are rejected by throwing into the catch below.
      if (SlimeStorage.VerToNum(ver) < SlimeStorage.VerToNum(2, 1, 0)) {
        throw new ArgumentException("Invalid version: " + SlimeStorage.VerToStr(ver));
      }
      if (SlimeStorage.VerToNum(ver) > SlimeStorage.VerToNum(SlimeStorage.currentVersion)) {
      }

      // Compared as invariant-culture floats, so an "imv" of "2.31" against an app version of
      // "2.30" shows the update notice and returns without showing the panel.
      if (query.ContainsKey("imv") && float.Parse(query["imv"], CultureInfo.InvariantCulture) > float.Parse(Application.version, CultureInfo.InvariantCulture)) {
        slimer.ShowNotificationRichText("Update Required<size=10><br><br></size><size=25>This gift requires app version " + query["imv"] + " or higher</size>");
        return;
      }

      label = query["l"];

      var cb = query["cb"];
      // Colors travel as hex without "#", so "FF8800" is parsed as "#FF8800"; a failed parse
      // throws into the catch.
      if (!ColorUtility.TryParseHtmlString("#" + cb, out boxColor)) {
        throw new ArgumentException("Unable to parse cb: " + cb);
      }

      var cr = query["cr"];
      if (!ColorUtility.TryParseHtmlString("#" + cr, out ribbonColor)) {
        throw new ArgumentException("Unable to parse cr: " + cr);
      }

      Transform t = MainPanel.transform;
      // Every matching image in the panel is colored, not only the first.
      GameUtils.FindDeepChildren(t, "BoxImageTop").ForEach(tr => tr.GetComponent<Image>().color = boxColor);
      GameUtils.FindDeepChildren(t, "BoxImageBottom").ForEach(tr => tr.GetComponent<Image>().color = boxColor);
      GameUtils.FindDeepChildren(t, "RibbonImageTop").ForEach(tr => tr.GetComponent<Image>().color = ribbonColor);
      GameUtils.FindDeepChildren(t, "RibbonImageBottom").ForEach(tr => tr.GetComponent<Image>().color = ribbonColor);
    }
    catch (Exception e) {
      // A missing query key from the dictionary indexer or any failed parse lands here.
      Debug.LogWarning("Error opening gift: " + e);
      slimer.ChangeToSavedSlime();
      slimer.ShowNotification("Unable to open gift" + (label == string.Empty ? string.Empty : ":\n" + NBidi.NBidi.LogicalToVisual(label)));
      Slimer.AnalyticsEvent("GiftRecieveError", new Dictionary<string, object> { { "error", e.Message } });
      return;
    }

    // Only the dialog is shown; the loading and opened-box panels wait for OnOpenGiftClick.
    GameUtils.FindDeepChild(MainPanel, "LoadingPanel").SetActive(false);
    GameUtils.FindDeepChild(MainPanel, "OpenBoxPanel").SetActive(false);
    GameUtils.FindDeepChild(MainPanel, "DialogPanel").SetActive(true);

    isActive = true;

    MainPanel.SetActive(true);
  }


  // Called from UI when the user chooses to open the gift
  public void OnOpenGiftClick() {
    StartCoroutine(LoadGiftCR());
  }


  void UpdateGiftWrapping() {
  }


  IEnumerator LoadGiftCR() {
    slimer.DisableMainUI();

    GameUtils.FindDeepChild(MainPanel, "LoadingPanel").SetActive(true);
    // Two frames pass so the loading panel is drawn before the slime is decoded.
    yield return null;
    yield return null;

    // Force an initial error status response until we reach completion
    var error = "General Error";

    // error starts non-empty and is cleared only at the two success points, so the finally block
    // treats any exception as a failed gift.
    try {
      SlimeStorage.CreateSlimeFromBase64Compressed(query["d"], slimer);

      // Apply label (this cannot be passed via share string)
      slimer.displayLabel = label;

      if (string.IsNullOrEmpty(slimer.slimeUUID)) {
        error = "Missing slime UUID";
        throw new ArgumentException(error);
      }
      // A slime whose UUID is already stored is selected as it is, not created and saved again.
      if (slimer.SlimeUuidExists(slimer.slimeUUID)) {
        // Slime has already been recieved before so we don't need to do any setup
        slimer.InitPlayMode();
        slimer.OnChangeSlime(slimer.GetSlimeUIFromUuid(slimer.slimeUUID).name);

        slimer.ShowNotification("Opening Gift" + (label == string.Empty ? string.Empty : ":\n" + NBidi.NBidi.LogicalToVisual(label)));
        Slimer.AnalyticsEvent("GiftRecieveAgain", new Dictionary<string, object>());
        OnFinalize();
        error = string.Empty;
        yield break;
      }

      slimer.EnableSlimeGraphics();
      yield return null;
      // New gifts only: the decoded slime is initialized and saved before it is selected.
      slimer.InitSlimeAndSave(isEyeCandy: false, isJalrolix: false);
      slimer.OnChangeSlime(slimer.slimeName);

      GameUtils.FindDeepChild(MainPanel, "SlimeImage").GetComponent<RawImage>().texture = slimer.GetSlimeIconTexture();
      var hasLabel = label.Length > 0;
      GameUtils.FindDeepChild(MainPanel, "LabelBackground").SetActive(hasLabel);
      GameUtils.FindDeepChild(MainPanel, "SlimeLabel").GetComponent<Text>().text = NBidi.NBidi.LogicalToVisual(label);

      // Completion
      error = string.Empty;
    }
    finally {
      // Force an error state until we complete the process
      if (error != string.Empty) {
        Debug.LogWarning("Error opening gift: " + error);
        slimer.ChangeToSavedSlime();
        slimer.ShowNotification("Unable to open gift" + (label == string.Empty ? string.Empty : ":\n" + NBidi.NBidi.LogicalToVisual(label)));
        Slimer.AnalyticsEvent("GiftRecieveError", new Dictionary<string, object> { { "error", error } });
        OnFinalize();
      }
    }
    if (error != string.Empty) {
      yield break;
    }

    MainPanel.SetActive(true);
    isActive = true;

    // The opened-box panel appears only after the slime change has finished.
    yield return StartCoroutine(slimer.WaitForChangeSlime());
    yield return null;

    GameUtils.FindDeepChild(MainPanel, "OpenBoxPanel").SetActive(true);

    Slimer.AnalyticsEvent("GiftRecieve", new Dictionary<string, object>());
  }


  public void OnCancel() {
    OnFinalize();
    // Cancelling ends the activity and returns slimer to its previous state.
    slimer.RevertToPreviousState();
  }


  public void OnClose() {
    OnFinalize();
    // Closing keeps the received slime selected.
    slimer.OnChangeSlime(slimer.slimeName);
  }


  bool OnFinalize() {
    // The panel is hidden even when inactive; the return value only reports whether an activity
    // was ended.
    MainPanel.SetActive(false);
    if (!isActive) {
      return false;
    }

    isActive = false;

    return true;
  }
}
