// The start: plays the host's part (the scene, frames, the user's clicks). Arguments:
// DATA_FOLDER (the device's storage), then send LABEL BOXHEX RIBBONHEX, or open LINK
using UnityEngine;
using UnityEngine.UI;
using System;
using System.IO;
using System.Threading;

var game = GiftScene.Build(args[0]);
var slimer = game.GetComponent<Slimer>();
if (args[1] == "send") {
  Console.WriteLine("Long link: " + GiftScene.Send(game, args[2], args[3], args[4]));
  Console.WriteLine("Shared: " + GUIUtility.systemCopyBuffer);
} else {
  GiftScene.Open(game, new Uri(args[2]));
  Console.WriteLine("Notification: " + GameObject.Find("NotificationText")?.GetComponent<Text>().text);
  Console.WriteLine("Current slime: " + slimer.displayLabel + " " + slimer.slimeUUID);
  slimer.slimes.ForEach(slime => Console.WriteLine("In the collection: " + slime.label + " " + slime.uuid));
  game.GetComponent<GiftReciever>().OnClose();
}


public static class GiftScene {
  // The hierarchy the scripts look up by name, the inspector's colours, and the three scripts on one
  // GameObject; Start()s have run when it returns
  public static GameObject Build(string dataFolder) {
    Host.NewScene();
    Application.persistentDataPath = Directory.CreateDirectory(dataFolder).FullName;
    Add(null, "SlimeGraphics");
    var canvas = Add(null, "Canvas");
    Add(canvas, "MainUIPanel");
    Add(canvas, "BusyPanel").SetActive(false);
    Add(Add(canvas, "NotificationPanel"), "NotificationText").AddComponent<Text>();
    Panel("NotificationPanel").SetActive(false);

    var createPanel = Add(canvas, "GiftCreatePanel");
    Add(createPanel, "SlimeImage").AddComponent<RawImage>();
    AddWrapping(createPanel);
    Add(Add(createPanel, "BoxColorPanel"), "BoxColorNextButton").AddComponent<Button>();
    Add(Add(createPanel, "RibbonColorPanel"), "RibbonColorNextButton").AddComponent<Button>();
    Add(createPanel, "GiftSharePanel");

    var recievePanel = Add(canvas, "GiftRecievePanel");
    AddWrapping(Add(recievePanel, "DialogPanel"));
    Add(recievePanel, "LoadingPanel");
    var openBoxPanel = Add(recievePanel, "OpenBoxPanel");
    AddWrapping(openBoxPanel);
    Add(openBoxPanel, "SlimeImage").AddComponent<RawImage>();
    Add(Add(openBoxPanel, "LabelBackground"), "SlimeLabel").AddComponent<Text>();

    var game = new GameObject("Slime");
    game.AddComponent<Slimer>();
    var creator = game.AddComponent<GiftCreator>();
    creator.defaultBoxColor = new Color(1f, 1f, 1f);
    creator.defaultRibbonColor = new Color(0.8f, 0.8f, 0.8f);
    game.AddComponent<GiftReciever>();
    Host.Frame();
    return game;
  }


  static GameObject Add(GameObject parent, string name) {
    var gameObject = new GameObject(name);
    gameObject.transform.SetParent(parent?.transform);
    return gameObject;
  }


  static void AddWrapping(GameObject panel) {
    foreach (var name in new[] { "BoxImageTop", "BoxImageBottom", "RibbonImageTop", "RibbonImageBottom" }) {
      Add(panel, name).AddComponent<Image>();
    }
  }


  public static GameObject Panel(string name) {
    return GameUtils.FindDeepChild(GameObject.Find("Canvas"), name);
  }


  // Frames, until done() or that many have passed
  public static void RunFrames(int frames, Func<bool> done = null) {
    for (var frame = 0; frame < frames && done?.Invoke() != true; frame++) {
      Host.Frame();
      Thread.Sleep(5);
    }
  }


  // A colour swatch of the colour panels
  public static Image Swatch(string hex) {
    var swatch = new GameObject("Swatch").AddComponent<Image>();
    ColorUtility.TryParseHtmlString("#" + hex, out swatch.color);
    return swatch;
  }


  public static Slimer MakeUserSlime(GameObject game, string label) {
    var slimer = game.GetComponent<Slimer>();
    slimer.slimeUUID = string.Empty;
    slimer.displayLabel = label;
    slimer.InitSlimeAndSave(isEyeCandy: false, isJalrolix: false);
    return slimer;
  }


  // Sends a new user slime as a gift; returns the long link
  public static string Send(GameObject game, string label, string boxHex, string ribbonHex) {
    MakeUserSlime(game, label);
    Host.keysHeld.Add(KeyCode.LeftControl);
    var creator = game.GetComponent<GiftCreator>();
    creator.Init();
    creator.OnChangeBoxColor(Swatch(boxHex));
    RunFrames(15);
    creator.OnChangeBoxColorNext();
    creator.OnChangeRibbonColor(Swatch(ribbonHex));
    RunFrames(15);
    creator.OnChangeRibbonColorNext();
    RunFrames(1000, () => Panel("GiftSharePanel").activeSelf);
    return creator.CreateLongGiftLink();
  }


  // Opens a link as the device hands it over, and the gift where the dialog shows
  public static void Open(GameObject game, Uri link) {
    game.GetComponent<Slimer>().ActivateSlimeFromUri(link);
    if (Panel("GiftRecievePanel").activeSelf) {
      game.GetComponent<GiftReciever>().OnOpenGiftClick();
      RunFrames(1000, () => !Panel("GiftRecievePanel").activeSelf || Panel("OpenBoxPanel").activeSelf);
    }
  }
}
