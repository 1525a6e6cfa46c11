// A track scene: the camera, the in-race menus, the game, the level's properties and physics, and
// one placeholder course that every track W1T1 ... W3T7 uses. W1T1 also carries the tutorial.
//
// The course, left to right: the start flag at x 0, a coin, a bump, a pit with a kill trigger that
// a jump clears, a speed boost, a slope down, a gap bridged by a moving platform, then a second
// curve that morphs and waves, with the finish line on it.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

static class TrackScene
{
	// The finish line's x, and the x of the pit's two edges.
	public const float FinishX = 48f;
	public const float PitStartX = 18f;
	public const float PitEndX = 20.5f;

	// One music clip asset per world, which the tracks of that world share.
	static readonly AudioClip[] music = { Kit.Clip("Music W1", 60f), Kit.Clip("Music W2", 60f), Kit.Clip("Music W3", 60f) };

	public static void Build(int world, int track)
	{
		GameObject cam = Kit.Obj("Main Camera", null, new Vector3(0f, 0f, -10f));
		cam.tag = "MainCamera";
		cam.Add<Camera>(c => c.orthographicSize = 5f);
		cam.Add<CameraFollow>(f =>
		{
			f.minXAndY = new Vector2(-10f, -10f);
			f.maxXAndY = new Vector2(200f, 20f);
		});

		InGameMenus menus = Kit.Obj("InGameMenus").Add<InGameMenus>();
		BuildCanvas(menus);

		Kit.Obj("Game").Add<bcGame>(game =>
		{
			game.goldSnd = Kit.Clip("Gold");
			game.finishSnd = Kit.Clip("Finish");
			game.countdownSnd = Kit.Clip("Countdown");
			game.raceStartSnd = Kit.Clip("RaceStart");
			game.UIclickSnd = Kit.Clip("Click");
			game.newBestTimeSnd = Kit.Clip("NewBest");
			game.nameLabelFont = new Font { name = "LabelFont" };
			game.nameLabelMat = Kit.Mat("GUI/Text Shader");
		});

		GameObject level = Kit.Obj("Level");
		level.Add<LevelProperties>(props =>
		{
			props.Music = music[world - 1];
			props.showDropShadow = true;
			// A run that only jumps the pit takes about 9.1 s, one that rolls after the boost 8.2 s,
			// and one that rolls into the boost 8.1 s.
			props.starTime = 8.1f;
			props.goldTime = 8.5f;
			props.silverTime = 9.5f;
			props.bronzeTime = 12f;
			props.KillY = -20f;
		});
		level.Add<PhysicsSystem>();

		BuildCourse();
		BuildProps();
		if (world == 1 && track == 1)
		{
			BuildTutorial();
		}
	}

	// ---- the in-race menus ----

	static void BuildCanvas(InGameMenus menus)
	{
		Transform canvas = Kit.Canvas("InGameCanvas").transform;
		menus.InGameCanvas = canvas.gameObject;
		menus.RollBtn = Kit.Blank("RollBtn");
		menus.JumpBtn = Kit.Blank("JumpBtn");
		menus.StandBtn = Kit.Blank("StandBtn");

		// Racing: the timer, the controls, pause and restart. InGameMenus hit-tests the controls,
		// pause and restart on screen, so they sit apart in the four corners: on a 1136 x 640
		// screen, left control (118, 120), right control (1018, 120), pause (1088, 580), restart
		// (48, 580).
		Transform panel = Kit.Ui("GamePanel", canvas, 0, 0, Screen.width, Screen.height).transform;
		menus.gamePanelObj = panel.gameObject;
		Kit.Label(panel, "TimeTextShadow", "", 2, 278);
		Kit.Label(panel, "TimeText", "", 0, 280);
		Kit.Label(panel, "InfoText", "", -300, 150);
		Kit.Label(panel, "Pickup", "[coin]", -380, 280, false);
		Kit.Label(panel, "ReplayText", "REPLAY", 0, 230, false);
		Kit.Img(panel, "LeftControlBtn", -450, -200, 200, 200);
		Kit.Img(panel, "RightControlBtn", 450, -200, 200, 200);
		Kit.Img(panel, "Pause", 520, 260, 80, 80);
		Kit.Img(panel, "Restart", -520, 260, 80, 80);

		// The countdown with the track's name and number.
		GameObject preRace = Kit.Ui("PreRaceUI", canvas, 0, 0, Screen.width, Screen.height);
		preRace.Add<Animator>();
		menus.preRaceUI = preRace;
		menus.preRace = new InGameMenus.PreRaceUI
		{
			levelName1 = Kit.Label(preRace.transform, "LevelName", "", 0, 120),
			levelName2 = Kit.Label(preRace.transform, "LevelNameShadow", "", 2, 118),
			levelNumber1 = Kit.Label(preRace.transform, "LevelNumber", "", 0, 170),
			levelNumber2 = Kit.Label(preRace.transform, "LevelNumberShadow", "", 2, 168),
			countdown1 = Kit.Label(preRace.transform, "Countdown", "", 0, 0),
			countdown2 = Kit.Label(preRace.transform, "CountdownShadow", "", 2, -2),
		};
		menus.solidBackground = Kit.Img(canvas, "SolidBackground", 0, 0, Screen.width, Screen.height);

		// Pause menu.
		GameObject pause = Kit.Ui("PauseMenu", canvas, 0, 0, 600, 400, false);
		pause.Add<Animator>();
		menus.pauseMenuObj = pause;
		Kit.Label(pause.transform, "PausedTxt", "PAUSED", 0, 160);
		menus.levelNameText = Kit.Label(pause.transform, "LevelNameTxt", "", 0, 120);
		Kit.Btn(pause.transform, "PauseResumeBtn", menus.OnPlayClick, 0, 40);
		Kit.Btn(pause.transform, "PauseRetryBtn", menus.OnRetryTrackClick, -200, -60);
		Kit.Btn(pause.transform, "PauseHomeBtn", menus.OnHomeClick, 0, -60);
		Kit.Btn(pause.transform, "PauseOptionsBtn", menus.OnOptionsClick, 200, -60);

		// End screen: times, medal, scores. The buttons tagged "Button" are found by name; Local,
		// Friend and Global are hit-tested by InGameMenus, the others are UI buttons.
		GameObject end = Kit.Ui("EndScreen", canvas, 0, 0, Screen.width, Screen.height, false);
		menus.endScreenUI = end;
		Transform e = end.transform;
		Kit.Label(e, "FinishedTxt", "FINISHED", 0, 250);
		Kit.Label(e, "LastTimeTxt", "", 0, 200);
		Kit.Label(e, "TimeDiffTxt", "", 0, 170);
		Kit.Label(e, "NextMedalTxt", "", 0, 130);
		Kit.Img(e, "HighlightPlace", 200, -14, 400, 23);
		Kit.Label(e, "PlacesTxt", "", 60, 0);
		Kit.Label(e, "TimesTxt", "", 160, 0);
		Kit.Label(e, "NamesTxt", "", 300, 0);
		Kit.Label(e, "NewBestTxt", "NEW BEST", 0, 90).tag = "NewBest";
		Kit.Label(e, "PickupTxt", "Coin found!", -300, 90).tag = "PickupUI";
		Kit.Img(e, "RetryHighlight", 150, -250, 180, 80).tag = "RetryHighlight";
		Kit.Btn(e, "LocalBtn", null, -420, -170, 120, 50).tag = "Button";
		Kit.Btn(e, "FriendBtn", null, -280, -170, 120, 50).tag = "Button";
		Kit.Btn(e, "GlobalBtn", null, -140, -170, 120, 50).tag = "Button";
		Kit.Btn(e, "EndNextBtn", menus.OnNextTrackClick, 400, -250).tag = "Button";
		Kit.Btn(e, "EndRetryBtn", menus.OnRetryTrackClick, 150, -250);
		Kit.Btn(e, "EndHomeBtn", menus.OnHomeClick, -100, -250);

		// Failed screen.
		GameObject fail = Kit.Ui("RaceFailed", canvas, 0, 0, Screen.width, Screen.height, false);
		menus.raceFailedUI = fail;
		Kit.Label(fail.transform, "FailedTxt", "RACE FAILED", 0, 200);
		Kit.Label(fail.transform, "MessageTxt", "", 0, 120);
		Kit.Btn(fail.transform, "FailRetryBtn", menus.OnRetryTrackClick, 150, -200);
		Kit.Btn(fail.transform, "FailHomeBtn", menus.OnHomeClick, -150, -200);

		// Tutorial: the controls picture and the hint with its arrows.
		GameObject tutorial = Kit.Ui("TutorialMenu", canvas, 0, 0, Screen.width, Screen.height);
		menus.tutorialMenuObj = tutorial;
		Kit.Label(Kit.Img(tutorial.transform, "ControlsImg", 0, 0, 600, 300).transform, "ControlsHelpTxt", "Jump, roll, or tap to start");
		Text hint = Kit.Label(tutorial.transform, "TutorialHint", "", 0, 150, false);
		hint.gameObject.Add<Animator>();
		foreach (string arrow in new[] { "LeftArrow", "RightArrow", "NextBtn", "UpArrow", "DownArrow" })
		{
			Kit.Img(hint.transform, arrow, 0, -60, 60, 60);
		}

		// Achievement banner and the hat it gives.
		GameObject trophy = Kit.Ui("TrophyUI", canvas, 0, 250, 500, 80);
		trophy.tag = "TrophyUI";
		trophy.Add<Animator>();
		Kit.Label(Kit.Img(trophy.transform, "Banner", 0, 0, 500, 80).transform, "BannerTxt");
		Image hat = Kit.Img(canvas, "HatToast", 300, 250, 80, 80);
		hat.tag = "HatToast";
		Kit.Label(hat.transform, "HatName", "", 0, -50);

		menus.optionsMenu = OptionsPanel(canvas, menus.OnOptionsClick);
	}

	// The in-race options, with the same children as the main menu's.
	static OptionsMenu OptionsPanel(Transform canvas, UnityAction onBack)
	{
		GameObject panel = Kit.Ui("OptionsMenu", canvas, 0, 0, 700, 500);
		OptionsMenu options = panel.Add<OptionsMenu>(o => o.clickSnd = Kit.Clip("Click"));
		Transform p = panel.transform;
		Kit.Label(p, "OptionsTitle", "OPTIONS", 0, 220);
		Kit.Sld(p, "SoundSlider", options.OnDragSoundVolume, 0, 5, 0, 150);
		Kit.Sld(p, "MusicSlider", options.OnDragMusicVolume, 0, 5, 0, 90);
		Kit.Tog(p, "SoundBtn", v => options.OnUpdateOptions(), -250, 150);
		Kit.Tog(p, "MusicBtn", v => options.OnUpdateOptions(), -250, 90);
		Kit.Tog(p, "DeveloperBtn", v => options.OnUpdateOptions(), -250, 30);
		Kit.Label(Kit.Btn(p, "ControlsBtn", options.OnClickControls, 0, -30, 300).transform, "ControlsTxt");
		Kit.Label(Kit.Btn(p, "GhostBtn", options.OnClickGhosts, 0, -100, 300).transform, "GhostTxt");
		options.ghostX = Kit.Img(p, "GhostX", 170, -100, 40, 40).gameObject;
		Kit.Btn(p, "OptionsBackBtn", onBack, 0, -200);
		return options;
	}

	// ---- the course ----

	static void BuildCourse()
	{
		Kit.Obj("Start Flag", null, new Vector3(0f, 0.9f, 0f)).tag = "StartFlag";

		// Floor: flat start, a bump, the pit, a slope down, and an end under the platform.
		LevelCurve floor = Curve("Floor", Vector2.zero, new Vector2(-12f, -12f), new Vector2(36f, 10f),
			new Vector3(-12f, 0f, 0f), new Vector3(8f, 0f, 0f), new Vector3(11f, 0.8f, 0f), new Vector3(14f, 0f, 0f),
			new Vector3(PitStartX, 0f, 0f), new Vector3(PitStartX + 0.3f, -6f, 0f), new Vector3(PitEndX - 0.3f, -6f, 0f),
			new Vector3(PitEndX, 0f, 0f), new Vector3(26f, 0f, 0f), new Vector3(29f, -1f, -0.4f), new Vector3(32f, -2f, 0f),
			new Vector3(36f, -2f, 0f));
		floor.curveMesh.showMesh = true;
		// A static curve's mesh is made in the editor ("Generate Mesh") and saved with the scene.
		floor.SetFromChildren(false);
		floor.GenerateMesh();

		Trigger(Kit.Obj("Coin", null, new Vector3(5f, 0.6f, 0f)).Add<Pickup>(), t => t.circleRadius = 0.5f);
		Trigger(Kit.Obj("Speed Boost", null, new Vector3(24f, 0.5f, 0f)).Add<SpeedBoost>(), null).gameObject.Add<Animator>();
		Trigger(Kit.Obj("Pit Kill", null, new Vector3((PitStartX + PitEndX) / 2f, -5.5f, 0f)).Add<Trigger>(), t =>
		{
			t.type = global::Trigger.CollisionType.BOX;
			t.boxExtent = new Vector2(1.5f, 1.5f);
			t.killPlayer = true;
			t.killTriggerMsg = new[] { "Mind the gap!" };
		});

		// The platform bridges 36 .. 41, moving half a unit each way; its top is level with the
		// floor on both sides.
		GameObject platform = Kit.Obj("Platform", null, new Vector3(38.5f, -2.5f, 0f));
		platform.Add<SpriteRenderer>(s => s.sprite = Kit.Blank("Platform"));
		platform.Add<MovingObject>(m =>
		{
			m.offset = new[] { new Vector2(0.5f, 0f), new Vector2(-0.5f, 0f) };
			m.moveSpeed = 0.5f;
			m.rotationOffset = new float[0];
		});
		bcContactAction spring = Kit.Obj("Springboard", platform.transform, new Vector3(0f, 0.6f, 0f)).Add<bcContactAction>(a => a.contactSnd = Kit.Clip("Boing"));
		spring.gameObject.Add<SpriteRenderer>(s => s.sprite = Kit.Blank("Springboard"));
		Kit.Obj("Platform Shape", platform.transform).Add<LevelShape>(s =>
		{
			s.shape = ShapeType.RECTANGLE;
			s.extent = new Vector2(4.5f, 0.5f);
			s.lineMaterial = Kit.Mat();
			s.contactActivator = spring;
		});

		// The last stretch morphs towards a hill and back, waves, and draws its line. The target of
		// the morph collides with nothing.
		LevelCurve hill = Curve("Morph Target", new Vector2(41f, -2f), new Vector2(0f, -5f), new Vector2(100f, 5f),
			new Vector3(0f, 0f, 0f), new Vector3(2f, 0f, 0f), new Vector3(5f, 0.6f, 0f), new Vector3(8f, 0f, 0f), new Vector3(100f, 0f, 0f));
		hill.collisionFlags = CollisionFlags.NONE;
		LevelCurve last = Curve("Wave Curve", new Vector2(41f, -2f), new Vector2(0f, -10f), new Vector2(100f, 5f),
			new Vector3(0f, 0f, 0f), new Vector3(100f, 0f, 0f));
		last.morphCurve = hill;
		last.autoMorphRate = 1f;
		last.wave.height = 0.05f;
		last.wave.scroll = 2f;
		last.line.show = true;
		last.curveMesh.showMesh = true;
		last.optimizeCurve = false;

		Trigger(Kit.Obj("Finish", null, new Vector3(FinishX, -1f, 0f)).Add<Checkpoint>(), t => t.type = global::Trigger.CollisionType.LINE);

		// A boulder that drops behind the start, with its own drop shadow.
		GameObject boulder = Kit.Obj("Boulder", null, new Vector3(-6f, 3f, 0f));
		boulder.Add<SpriteRenderer>(s => s.sprite = Kit.Blank("Boulder"));
		boulder.Add<DropShadow>();
		boulder.Add<PhysObject>(p => { p.radius = 0.5f; p.impactSnd = Kit.Clip("Thud"); });
	}

	// A curve with its spline points; each point is (x, y, slope) from the curve's position.
	static LevelCurve Curve(string name, Vector2 pos, Vector2 min, Vector2 max, params Vector3[] points)
	{
		GameObject go = Kit.Obj(name, null, pos);
		for (int i = 0; i < points.Length; i++)
		{
			GameObject point = Kit.Obj("Point" + i, go.transform, new Vector3(points[i].x, points[i].y, 0f));
			point.Add<SpriteRenderer>();
			point.Add<SplinePoint>(s => s.tangent = points[i].z);
		}
		return go.Add<LevelCurve>(c =>
		{
			c.minPos = min;
			c.maxPos = max;
			c.line = new LevelCurve.LineProps { material = Kit.Mat() };
			c.curveMesh = new LevelCurve.CurveMeshProps { material = Kit.Mat(), height = 3f };
			c.topMesh = new LevelCurve.CurveMeshProps { material = Kit.Mat() };
			c.wave = new LevelCurve.WaveProps();
		});
	}

	static T Trigger<T>(T trigger, System.Action<T> setup) where T : Trigger
	{
		trigger.targets = new GameObject[0];
		trigger.gameObject.Add<SpriteRenderer>(s => s.sprite = Kit.Blank(trigger.name));
		if (setup != null)
		{
			setup(trigger);
		}
		return trigger;
	}

	// ---- one of each prop ----

	static void BuildProps()
	{
		Kit.Obj("Bush", null, new Vector3(3f, 0.3f, 0f)).Add<Foliage>().gameObject.Add<SpriteRenderer>();

		Kit.Obj("Butterfly", null, new Vector3(10f, 2.5f, 0f)).Add<Creature>(c =>
		{
			c.boxExtent = new Vector2(1f, 0.5f);
			c.initialVel = new Vector2(0.6f, 0.3f);
			c.velRange = new Vector2(0.2f, 0.1f);
			c.flickerAmount = new Vector2(0.05f, 0.05f);
			c.flickerRate = new Vector2(3f, 4f);
		}).gameObject.Add<SpriteRenderer>();

		Kit.Obj("Far Hills", null, new Vector3(0f, 0f, 20f)).Add<ParallaxLayer>(l => l.scrollScale = new Vector2(0.3f, 0.8f)).gameObject.Add<SpriteRenderer>();

		Kit.Obj("Birdsong", null, new Vector3(12f, 3f, 0f)).Add<AudioSource>(a => { a.clip = Kit.Clip("Birds", 3f); a.playOnAwake = false; })
			.gameObject.Add<bcSound>(s => { s.startSoundTime = 2f; s.snds = new[] { Kit.Clip("Birds", 3f) }; });

		GameObject dust = Kit.Obj("Dust", null, new Vector3(30f, -1f, 0f));
		dust.Add<ParticleSystem>();
		dust.Add<MeshRenderer>();
		dust.Add<ParticleExtras>(p => { p.layerName = "Foreground"; p.resetOnLevelReset = true; });

		// A scrolling waterfall and drifting clouds that the trigger before the bump sets off.
		GameObject waterfall = Kit.Obj("Waterfall", null, new Vector3(22f, 1f, 2f));
		waterfall.Add<MeshRenderer>(r => r.sharedMaterial = Kit.Mat("Sprites/TexQuadScroll"));
		waterfall.Add<QuadExtras>(q => { q.layerName = "Background"; q.scrollTime = 2f; });
		GameObject clouds = Kit.Obj("Clouds", null, new Vector3(20f, 4f, 5f));
		clouds.Add<SpriteRenderer>(s => { s.sprite = Kit.Blank("Clouds"); s.sharedMaterial = Kit.Mat("Sprites/Default-Fog"); });
		clouds.Add<SpriteExtras>(s =>
		{
			s.scrollSpeed = new Vector2(0.3f, 0f);
			s.resetAfterOneScroll = true;
			s.fogAmount = 0.3f;
			s.triggeredSprite = Kit.Blank("CloudsLit");
		});
		Trigger(Kit.Obj("Scenery Trigger", null, new Vector3(7f, 0.5f, 0f)).Add<Trigger>(), t => t.targets = new[] { waterfall, clouds });
	}

	// ---- the tutorial on W1T1 ----

	static void BuildTutorial()
	{
		GameObject tutorial = Kit.Obj("Tutorial");
		tutorial.Add<Tutorial>();
		TutorialPoint(tutorial.transform, 16.8f, "Mind the gap!", "[UP] to jump.");
		TutorialPoint(tutorial.transform, 22f, "Roll to keep your speed. [DOWN]");
		TutorialPoint(tutorial.transform, 38f, "[UP] to stand up again.");
	}

	static void TutorialPoint(Transform parent, float x, params string[] messages)
	{
		GameObject point = Kit.Obj("TutorialPoint", parent, new Vector3(x, 0f, 0f));
		point.Add<SpriteRenderer>();
		point.Add<TutorialPoint>(p => p.messages = messages);
	}
}
