/*
 * Drives the gift scripts through whole scenes, sending and opening gifts and checking panels,
 * colours, notifications, the clipboard and the collection. Each test builds a fresh scene on a
 * new temp folder. Sending and opening go through GiftScene, which runs frames until the share
 * panel or the opened box shows. Receiving on another device is played by building a second scene
 * on a second folder.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.IO;
using Xunit;

// The engine's state is global, as Unity's is, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GiftTests {
  const string Link = "http://ixtetec.com/slime?";

  /// <summary>
  /// A new, empty folder for each call means that Slimer.Awake finds no slimes.json and starts with
  /// an empty collection.
  /// </summary>
  static GameObject Build() => GiftScene.Build(Directory.CreateTempSubdirectory().FullName);
  static Slimer BuildWithSlime() => GiftScene.MakeUserSlime(Build(), "Mine");
  static GameObject Panel(string name) => GiftScene.Panel(name);
  static Color ImageColor(string panel, string image) => GameUtils.FindDeepChild(Panel(panel), image).GetComponent<Image>().color;
  static bool Interactable(string button) => Panel(button).GetComponent<Button>().interactable;
  static string Notification() => Panel("NotificationText").GetComponent<Text>().text;


  [Fact]
  public void CreatesAndSharesAGiftOfTheCurrentSlime() {
    var game = Build();
    var query = GameUtils.GetUriQueryParams(new Uri(GiftScene.Send(game, "Blue + gold", "1020F080", "FFD700")));
    // The box hex carries alpha 80, yet the expected colour has alpha 1 and the link's cb holds
    // only the six RGB digits.
    var blue = new Color(0x10 / 255f, 0x20 / 255f, 0xF0 / 255f);
    Assert.Equal((blue, new Color(1f, 0xD7 / 255f, 0f)), (ImageColor("GiftCreatePanel", "BoxImageBottom"), ImageColor("GiftCreatePanel", "RibbonImageTop")));
    Assert.True(Panel("GiftSharePanel").activeSelf && !Panel("BusyPanel").activeSelf);
    // The clipboard holds the short link: the domain, then four URL-safe characters.
    Assert.Matches("^https://ixtetec.page.link/[A-Za-z0-9_-]{4}$", GUIUtility.systemCopyBuffer);
    // l comes back with its '+' and spaces after unescaping, and v is currentVersion as VerToStr
    // writes it.
    Assert.Equal(("2.3.0", "gift", "Blue + gold", "1020F0", "FFD700"), (query["v"], query["t"], query["l"], query["cb"], query["cr"]));
    var slimer = game.GetComponent<Slimer>();
    var uuid = slimer.slimeUUID;
    // d unpacks to the sender's UUID, so the link carries the slime data itself.
    SlimeStorage.CreateSlimeFromBase64Compressed(query["d"], slimer);
    Assert.Equal(uuid, slimer.slimeUUID);
  }


  [Fact]
  public void InitIsRefusedWhereTheGiftOptionIsNotAvailable() {
    var slimer = BuildWithSlime();
    var creator = slimer.GetComponent<GiftCreator>();
    // With LeftControl not held, Init throws.
    Assert.Throws<ArgumentException>(creator.Init);
    Host.keysHeld.Add(KeyCode.LeftControl);
    // Making the current slime eye candy marks it as not the user's own, so Init throws even with
    // the key held, and the main UI stays up.
    slimer.InitSlimeAndSave(isEyeCandy: true, isJalrolix: false);
    Assert.Throws<ArgumentException>(creator.Init);
    Assert.True(!Panel("GiftCreatePanel").activeSelf && Panel("MainUIPanel").activeSelf);
  }


  [Fact]
  public void CancelEndsGiftCreationOnceAndAGiftLinkEndsItToo() {
    var slimer = BuildWithSlime();
    var creator = slimer.GetComponent<GiftCreator>();
    Host.keysHeld.Add(KeyCode.LeftControl);
    creator.Init();
    // Right after Init, neither Next button can be pressed, since no colour has been picked yet.
    Assert.False(Interactable("BoxColorNextButton") || Interactable("RibbonColorNextButton"));
    creator.OnCancel();
    Assert.True(!Panel("GiftCreatePanel").activeSelf && Panel("MainUIPanel").activeSelf);
    slimer.DisableMainUI();
    // A second OnCancel, after creation has ended, must not bring back the main UI that
    // DisableMainUI hid.
    creator.OnCancel();
    Assert.False(Panel("MainUIPanel").activeSelf);

    creator.Init();
    // A gift link arriving during creation ends it, through the finalizations that
    // ActivateSlimeFromUri runs before GiftReciever starts.
    slimer.ActivateSlimeFromUri(new Uri(Link + "t=gift"));
    Assert.False(Panel("GiftCreatePanel").activeSelf);
  }


  [Fact]
  public void OpensAGiftIntoTheCollectionAndSwitchesToItWhenOpenedAgain() {
    var sender = Build();
    var link = new Uri(GiftScene.Send(sender, "Gift", "FF0000", "00FF00"));
    var uuid = sender.GetComponent<Slimer>().slimeUUID;
    // A second folder plays the receiving device, so the gift is not yet in its collection.
    var device = Directory.CreateTempSubdirectory().FullName;
    var game = GiftScene.Build(device);
    var slimer = GiftScene.MakeUserSlime(game, "Mine");

    GiftScene.Open(game, link);
    Assert.Equal((new Color(1f, 0f, 0f), new Color(0f, 1f, 0f)), (ImageColor("DialogPanel", "BoxImageTop"), ImageColor("DialogPanel", "RibbonImageBottom")));
    Assert.True(Panel("OpenBoxPanel").activeSelf);
    Assert.Equal("Gift", Panel("SlimeLabel").GetComponent<Text>().text);
    // The gift joins Mine, for a count of 2, and keeps the sender's label and UUID.
    Assert.Equal(("Gift", uuid, 2), (slimer.displayLabel, slimer.slimeUUID, slimer.slimes.Count));
    game.GetComponent<GiftReciever>().OnClose();
    Assert.True(!Panel("GiftRecievePanel").activeSelf && Panel("MainUIPanel").activeSelf);

    // A new start shows the saved collection and slime again
    game = GiftScene.Build(device);
    // Awake reads the slimes.json that OnChangeSlime wrote, so the gift is current again.
    slimer = game.GetComponent<Slimer>();
    Assert.Equal(uuid, slimer.slimeUUID);
    slimer.OnChangeSlime(slimer.slimes[0].name);
    // Opening the same link again finds the UUID already present: the notification names it and no
    // third entry is added.
    GiftScene.Open(game, link);
    Assert.Equal("Opening Gift:\nGift", Notification());
    Assert.Equal(("Gift", uuid, 2), (slimer.displayLabel, slimer.slimeUUID, slimer.slimes.Count));
  }


  [Theory]
  [InlineData("v=2.0.9&t=gift&l=Old&cb=FF0000&cr=00FF00&d=", "Unable to open gift")]
  [InlineData("v=2.3.0&t=gift&l=Bad&cb=FF00&cr=00FF00&d=", "Unable to open gift:\nBad")]
  [InlineData("v=2.3.0&t=gift&l=Bad&cr=00FF00&d=", "Unable to open gift:\nBad")]
  [InlineData("v=2.3.0&t=gift&l=Bad&cb=FF0000&cr=00FF00&d=bm90IGd6aXA%3D", "Unable to open gift:\nBad")]
  [InlineData("v=2.3.0&t=gift&l=Bad&cb=FF0000&cr=00FF00&d=H4sIAAAAAAACA2NiZgAAv17o1wMAAAA%3D", "Unable to open gift:\nBad")]
  [InlineData("v=2.3.0&t=gift&l=New&cb=FF0000&cr=00FF00&imv=2.31", "Update Required")]
  public void RefusesABadGiftLinkAndKeepsTheSavedSlime(string query, string notification) {
    var slimer = BuildWithSlime();
    var uuid = slimer.slimeUUID;
    GiftScene.Open(slimer.gameObject, new Uri(Link + query));
    Assert.StartsWith(notification, Notification());
    // After a refusal, Mine stays current and the collection keeps its single slime.
    Assert.Equal(("Mine", uuid, 1), (slimer.displayLabel, slimer.slimeUUID, slimer.slimes.Count));
    Assert.True(!Panel("GiftRecievePanel").activeSelf && Panel("MainUIPanel").activeSelf);
  }


  [Fact]
  public void CancelEndsTheGiftDialog() {
    var slimer = BuildWithSlime();
    // The link has no d, yet the dialog shows before any gift is opened.
    slimer.ActivateSlimeFromUri(new Uri(Link + "v=2.3.0&t=gift&l=Gift&cb=FF0000&cr=00FF00"));
    Assert.True(Panel("DialogPanel").activeSelf);
    slimer.GetComponent<GiftReciever>().OnCancel();
    Assert.True(!Panel("GiftRecievePanel").activeSelf && Panel("MainUIPanel").activeSelf);
  }
}
