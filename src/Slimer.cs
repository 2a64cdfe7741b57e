using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

public class SlimeUI {
  public string name, uuid, label;
  public bool isLocal, isUser;
}


// The current slime and the collection, kept in storage with the saved slime's name so the next
// start shows them again. Sits on the GameObject that holds GiftCreator and GiftReciever.
public class Slimer : MonoBehaviour {
  public string slimeName;
  public string slimeUUID = string.Empty;
  public string displayLabel = string.Empty;
  public SlimeUI uiElement;
  public List<SlimeUI> slimes = new List<SlimeUI>();

  string savedSlimeName;
  List<Func<bool>> activityFinalizations = new List<Func<bool>>();
  GameObject mainUI;
  GameObject busyPanel;
  GameObject notificationPanel;
  GameObject slimeGraphics;

  class SavedCollection {
    public string current;
    public List<SlimeUI> slimes;
  }

  static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions { IncludeFields = true };
  static string CollectionPath => Path.Combine(Application.persistentDataPath, "slimes.json");


  void Awake() {
    GameObject canvas = GameObject.Find("Canvas");
    mainUI = GameUtils.FindDeepChild(canvas, "MainUIPanel");
    busyPanel = GameUtils.FindDeepChild(canvas, "BusyPanel");
    notificationPanel = GameUtils.FindDeepChild(canvas, "NotificationPanel");
    slimeGraphics = GameObject.Find("SlimeGraphics");

    if (File.Exists(CollectionPath)) {
      var saved = JsonSerializer.Deserialize<SavedCollection>(File.ReadAllText(CollectionPath), jsonOptions);
      slimes = saved.slimes;
      savedSlimeName = saved.current;
    }
    ChangeToSavedSlime();
  }


  // Makes saved slime name current, and the saved slime, in play mode
  public void OnChangeSlime(string name) {
    uiElement = slimes.Find(s => s.name == name);
    slimeName = uiElement?.name;
    slimeUUID = uiElement?.uuid ?? string.Empty;
    displayLabel = uiElement?.label ?? string.Empty;
    savedSlimeName = slimeName;
    File.WriteAllText(CollectionPath, JsonSerializer.Serialize(new SavedCollection { current = savedSlimeName, slimes = slimes }, jsonOptions));
    InitPlayMode();
  }


  // OnChangeSlime is done when it returns
  public IEnumerator WaitForChangeSlime() {
    yield break;
  }


  // Drops an unsaved current slime and returns to the saved one
  public void ChangeToSavedSlime() {
    OnChangeSlime(savedSlimeName);
  }


  public bool SlimeUuidExists(string uuid) {
    return slimes.Exists(s => s.uuid == uuid);
  }


  public SlimeUI GetSlimeUIFromUuid(string uuid) {
    return slimes.Find(s => s.uuid == uuid);
  }


  // Adds the current slime to the collection under a new slimeName and saves it; isUser is for
  // neither eye candy nor Jalrolix
  public void InitSlimeAndSave(bool isEyeCandy, bool isJalrolix) {
    if (string.IsNullOrEmpty(slimeUUID)) {
      slimeUUID = Guid.NewGuid().ToString();
    }
    slimeName = "slime-" + Guid.NewGuid().ToString("N");
    slimes.Add(new SlimeUI { name = slimeName, uuid = slimeUUID, label = displayLabel, isLocal = true, isUser = !isEyeCandy && !isJalrolix });
    SlimeStorage.SaveSlime(this);
    OnChangeSlime(slimeName);
  }


  public void EnableSlimeGraphics() {
    slimeGraphics.SetActive(true);
  }


  // The icon renderer is not part of this project: a blank placeholder named after the slime
  public Texture GetSlimeIconTexture() {
    return new Texture { name = slimeName };
  }


  public void DisableMainUI() {
    mainUI.SetActive(false);
  }


  // The saved slime brings the main UI back with it
  public void RevertToPreviousState() {
    ChangeToSavedSlime();
  }


  public void InitPlayMode() {
    mainUI.SetActive(true);
    EnableSlimeGraphics();
  }


  public void BusyPanelShow() {
    busyPanel.SetActive(true);
  }


  public void BusyPanelHide() {
    busyPanel.SetActive(false);
  }


  public void ShowNotification(string text) {
    ShowNotification(text, false);
  }


  public void ShowNotificationRichText(string text) {
    ShowNotification(text, true);
  }


  void ShowNotification(string text, bool richText) {
    notificationPanel.SetActive(true);
    Text notificationText = GameUtils.FindDeepChild(notificationPanel, "NotificationText").GetComponent<Text>();
    notificationText.supportRichText = richText;
    notificationText.text = text;
  }


  // The share sheet is the device's: the text goes to the clipboard
  public void InitShare(string subject, string eventName, string url, string text) {
    GUIUtility.systemCopyBuffer = text;
    AnalyticsEvent(eventName, new Dictionary<string, object> { { "url", url } });
  }


  // The analytics service is not part of this project: events go to the log
  public static void AnalyticsEvent(string name, Dictionary<string, object> data) {
    Debug.Log("Analytics event " + name + ": " + string.Join(", ", data));
  }


  public void RegisterActivityFinalization(Func<bool> finalization) {
    activityFinalizations.Add(finalization);
  }


  // Where receiving starts: the activities running are finalized before a new one starts
  public void ActivateSlimeFromUri(Uri uri) {
    var query = GameUtils.GetUriQueryParams(uri);
    if (query.GetValueOrDefault("t") != "gift") {
      Debug.Log("Link type not handled: " + uri);
      return;
    }
    activityFinalizations.ForEach(finalize => finalize());
    GetComponent<GiftReciever>().Init(uri);
  }
}
