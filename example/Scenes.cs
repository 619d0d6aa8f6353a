/*
 * Builds each scene of the game in code and registers it with the engine under the name it is
 * loaded by. Register must run first, as Host.Start does it. It stores the Host that the Chess and
 * Fighting builders hand their player objects to, and it sets the sorting-layer order and the
 * layer names that FightingScene looks up. Each builder makes objects with Obj and wires
 * components by writing their private fields through Set and With. Its placeholder assets carry
 * only a name, plus a length for clips, and those names are what Host's Show prints. The three
 * Fighting scenes share one builder and so come out identical.
 */
using System;
using System.Reflection;
using Audio;
using Chess;
using Chess.Frontend;
using Data;
using Player.CharacterController;
using Player.HealthSystem;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Playables;
using UnityEngine.UI;
using WeaponSystem;
using WeaponSystem.GunSystem;
using WeaponSystem.MeleeCombatSystem;

namespace Example
{
    /// <summary>
    /// Builds the game's scenes in code, as the Unity editor's scene files would lay them out, with
    /// blank placeholder sprites, sounds and fonts named after what they stand for.
    /// </summary>
    public static class Scenes
    {
        /// <summary>
        /// ChessScene and FightingScene call AddPlayer on this, so they throw
        /// NullReferenceException if Register has not run.
        /// </summary>
        private static Host host;

        public static void Register(Host owner)
        {
            host = owner;
            // The project's settings: sorting layers back to front, and the layers.
            SortingLayer.Names.Clear();
            // The list is cleared before it is refilled, so a second Register, from a later Start,
            // does not list each layer twice.
            SortingLayer.Names.AddRange(new[] { "Default", "ChessPieces", "MovePreview", "KingCheckPreview", "ChessCursor", "PromBackground", "PromPiece" });
            // Naming layers 6 and 7 is what lets FightingScene's NameToLayer("Ground") and
            // GetMask("Ground", "Player") find them.
            LayerMask.LayerNames[6] = "Ground";
            LayerMask.LayerNames[7] = "Player";

            // Fighting_1, Fighting_2 and Fighting_3 all map to the same builder.
            Engine.RegisterScene("MainMenu", MainMenuScene);
            Engine.RegisterScene("Chess", ChessScene);
            for (int i = 1; i <= 3; i++) Engine.RegisterScene("Fighting_" + i, FightingScene);
        }

        #region helpers
        /// <summary>Sets a field, serialized or not, as the editor's inspector would.</summary>
        public static void Set(object target, string field, object value)
        {
            // GetField with NonPublic does not return private fields declared on a base class, so
            // the loop walks up the base chain itself. If a name repeats, the most derived
            // declaring type wins.
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (info == null) continue;
                info.SetValue(target, value);
                return;
            }
            // A misspelt or renamed field fails here, while the scene is built, rather than
            // leaving a component unwired.
            throw new ArgumentException(target.GetType().Name + " has no field " + field);
        }

        private static T With<T>(T target, params (string field, object value)[] fields)
        {
            // Pairs are applied in order, so a field named twice keeps its last value. Returning
            // the target lets a call wrap AddComponent and still yield the component.
            foreach ((string field, object value) in fields) Set(target, field, value);
            return target;
        }

        private static GameObject Obj(string name, GameObject parent = null, float x = 0, float y = 0, bool active = true)
        {
            GameObject go = new GameObject(name);
            if (parent != null) go.transform.parent = parent.transform;
            // x and y are local to the parent, and z is always 0.
            go.transform.localPosition = new Vector3(x, y, 0);
            // Deactivation happens after parenting. A child of an inactive parent is inactive in
            // the hierarchy even when active is true.
            if (!active) go.SetActive(false);
            return go;
        }

        /// <summary>
        /// A sprite carries only its name, which is the text Show prints in each grid cell.
        /// </summary>
        private static Sprite Sprite(string name) => new Sprite { name = name };

        /// <summary>
        /// Clips default to half a second; ChessMusic passes 120.
        /// </summary>
        private static AudioClip Clip(string name, float length = 0.5f) => new AudioClip { name = name, length = length };

        private static TextMeshProUGUI Text(string name, GameObject parent, string text = "")
        {
            TextMeshProUGUI tmp = Obj(name, parent).AddComponent<TextMeshProUGUI>();
            // Show skips empty texts, so one left at "" (WinnerText, for example) stays out of its
            // output until code fills it.
            tmp.text = text;
            return tmp;
        }

        private static Button Button(string name, GameObject parent, UnityAction onClick)
        {
            Button button = Obj(name, parent).AddComponent<Button>();
            // The Host's "ui NAME" command invokes onClick, which reaches this listener.
            button.onClick.AddListener(onClick);
            return button;
        }

        private static Slider Slider(string name, GameObject parent, float min, float max, float value, UnityAction<float> onChanged)
        {
            Slider slider = Obj(name, parent).AddComponent<Slider>();
            slider.minValue = min;
            slider.maxValue = max;
            // Every slider starts in whole numbers; FightingScene turns this off for its reload
            // slider.
            slider.wholeNumbers = true;
            slider.value = value;
            // The listener is added only after the starting value is assigned, so that first
            // assignment does not reach it.
            slider.onValueChanged.AddListener(onChanged);
            return slider;
        }

        /// <summary>Opens a panel of the main menu in place of the menu, as the editor's OnClick list does.</summary>
        private static UnityAction Open(GameObject mainMenu, GameObject panel) => () =>
        {
            // Nothing changes until a click runs this closure, which hides the menu and then shows
            // the panel.
            mainMenu.SetActive(false);
            panel.SetActive(true);
        };

        private static void CameraAndEventSystem()
        {
            // The MainCamera tag is what makes this camera Camera.main. Each scene builder calls
            // this helper first.
            Obj("Main Camera", x: 0, y: 0).AddComponent<Camera>().tag = "MainCamera";
            Obj("EventSystem").AddComponent<EventSystem>();
        }
        #endregion

        private static void MainMenuScene()
        {
            CameraAndEventSystem();

            GameObject audio = Obj("AudioManager");
            AudioSource music = Obj("Music", audio).AddComponent<AudioSource>();
            // Only the music source loops. The effect source is used for one-shots.
            music.loop = true;
            // Clip names matter: AudioManager.PlayOneShot looks sounds up by name in chessSounds
            // or fightingSounds. For example, the pistol's "Shoot" in FightingScene must match the
            // "Shoot" clip here.
            With(audio.AddComponent<AudioManager>(),
                ("musicSource", music),
                ("effectSource", Obj("Effects", audio).AddComponent<AudioSource>()),
                ("chessMusic", Clip("ChessMusic", 120f)),
                ("chessSounds", new[] { Clip("Placement"), Clip("Select") }),
                ("fightingSounds", new[] { Clip("Shoot"), Clip("Reload"), Clip("BulletHitsGround"), Clip("Sword") }));

            Font font = new Font { name = "PixelFont", material = new Material { mainTexture = new Texture() } };
            With(Obj("FontManager").AddComponent<FontManager>(), ("fonts", new[] { font }));

            // Only MainMenu starts active; the other three panels wait for Open or the menu
            // components to show them.
            GameObject canvas = Obj("Canvas");
            GameObject mainMenu = Obj("MainMenu", canvas);
            GameObject chooseSideMenu = Obj("ChooseSideMenu", canvas, active: false);
            GameObject creditsMenu = Obj("CreditsMenu", canvas, active: false);
            GameObject controlsMenu = Obj("ControlsMenu", canvas, active: false);

            // ChooseSideMenu is created first because the MainMenu component and the slider
            // listeners below both need it.
            ChooseSideMenu chooseSide = chooseSideMenu.AddComponent<ChooseSideMenu>();
            MainMenu menu = With(mainMenu.AddComponent<MainMenu>(), ("mainMenu", mainMenu), ("chooseSideMenu", chooseSideMenu), ("chooseSide", chooseSide));
            Text("Title", mainMenu, "CHESS & FIGHT");
            Button playButton = Button("PlayButton", mainMenu, menu.NewGame);
            Button("ContinueButton", mainMenu, menu.Continue);
            Button controlsButton = Button("ControlsButton", mainMenu, Open(mainMenu, controlsMenu));
            Button creditsButton = Button("CreditsButton", mainMenu, Open(mainMenu, creditsMenu));

            // Clock runs 1 to 60 from 15, and bonus 0 to 30 from 10, matching the starting texts
            // "15 min" and "10 s" set below. Each change asks ChooseSideMenu to refresh its text.
            Slider clockSlider = Slider("ChessClockSlider", chooseSideMenu, 1, 60, 15, _ => chooseSide.UpdateChessClockText());
            Slider bonusSlider = Slider("BonusTimeSlider", chooseSideMenu, 0, 30, 10, _ => chooseSide.UpdateBonusTimeText());
            Button switchColor = Button("SwitchColorButton", chooseSideMenu, chooseSide.SwitchColor);
            // As built, "ui SwitchColorButton" only reports that it is not interactable until game
            // code enables it.
            switchColor.interactable = false;
            Button("StartButton", chooseSideMenu, chooseSide.PlayGame);
            Button("BackButton", chooseSideMenu, chooseSide.Back);
            With(chooseSide,
                ("chooseSideMenu", chooseSideMenu), ("mainMenu", mainMenu), ("playButton", playButton.gameObject),
                ("player1DeviceText", Text("Player1DeviceText", chooseSideMenu, "PRESS A BUTTON").gameObject),
                ("player2DeviceText", Text("Player2DeviceText", chooseSideMenu, "PRESS A BUTTON").gameObject),
                ("player1ColorText", Text("Player1ColorText", chooseSideMenu, "WHITE").gameObject),
                ("player2ColorText", Text("Player2ColorText", chooseSideMenu, "BLACK").gameObject),
                ("chessClockSlider", clockSlider.gameObject), ("bonusTimeSlider", bonusSlider.gameObject),
                ("chessClockSelection", Obj("ChessClockSelection", chooseSideMenu)),
                ("bonusTimeSelection", Obj("BonusTimeSelection", chooseSideMenu)),
                ("chessClockValueText", Text("ChessClockValueText", chooseSideMenu, "15 min").gameObject),
                ("bonusTimeValueText", Text("BonusTimeValueText", chooseSideMenu, "10 s").gameObject),
                ("switchColorButton", switchColor));

            CreditsMenu credits = With(creditsMenu.AddComponent<CreditsMenu>(), ("creditsMenu", creditsMenu), ("mainMenu", mainMenu), ("creditsButton", creditsButton.gameObject));
            foreach (MethodInfo handler in typeof(CreditsMenu).GetMethods())
            {
                // One button per public CreditsMenu method whose name starts with "Credit", named
                // after that method so "ui NAME" reaches it. CreateDelegate throws
                // ArgumentException for a method that takes parameters or returns a value.
                if (handler.Name.StartsWith("Credit")) Button(handler.Name, creditsMenu, (UnityAction)handler.CreateDelegate(typeof(UnityAction), credits));
            }
            Button("BackButton", creditsMenu, credits.Back);

            ControlsMenu controls = With(controlsMenu.AddComponent<ControlsMenu>(), ("controlsMenu", controlsMenu), ("mainMenu", mainMenu), ("controlsButton", controlsButton.gameObject));
            Text("ControlsText", controlsMenu, "MOUSE OR D-PAD: MOVE, CLICK OR SOUTH: SELECT");
            Button("BackButton", controlsMenu, controls.Back);
        }

        private static ChessSprites.Pieces PieceSprites(string colour)
        {
            // Names are the colour letter plus the piece letter, such as "wP" or "bK", two
            // characters that fit Show's grid columns.
            return new ChessSprites.Pieces
            {
                pawn = Sprite(colour + "P"), bishop = Sprite(colour + "B"), knight = Sprite(colour + "N"),
                rook = Sprite(colour + "R"), queen = Sprite(colour + "Q"), king = Sprite(colour + "K")
            };
        }

        private static void ChessScene()
        {
            CameraAndEventSystem();

            ChessSprites sprites = With(ScriptableObject.CreateInstance<ChessSprites>(), ("white", PieceSprites("w")), ("black", PieceSprites("b")));
            GameObject board = Obj("ChessBoard").AsPrefab();
            // Every board sprite name is two characters, so the move preview, cursors, check mark
            // and promotion art all print aligned in Show's grid.
            With(board.AddComponent<ChessBoard>(),
                ("pieceSprites", sprites), ("chessBoardOffset", new Vector2Int(-4, 4)), ("movePreview", Sprite("mv")),
                ("cursorWhiteSprite", Sprite("cW")), ("cursorBlackSprite", Sprite("cB")), ("checkPreviewSprite", Sprite("ck")),
                ("promBackgroundSprite", Sprite("pb")), ("promBorderSprite", Sprite("pB")));
            ParticleSystem placeEffect = Obj("PlaceEffect").AsPrefab().AddComponent<ParticleSystem>();
            ParticleSystem promEffect = Obj("PromEffect").AsPrefab().AddComponent<ParticleSystem>();

            GameObject controllerObject = Obj("ChessGameController");
            ChessGameController controller = controllerObject.AddComponent<ChessGameController>();
            GameObject canvas = Obj("Canvas");
            GameObject whiteTurnPanel = Obj("WhiteTurnPanel", canvas);
            Text("WhiteTurnText", whiteTurnPanel, "WHITE'S TURN");
            GameObject blackTurnPanel = Obj("BlackTurnPanel", canvas);
            Text("BlackTurnText", blackTurnPanel, "BLACK'S TURN");
            PlayableDirector transition = Obj("SceneTransition").AddComponent<PlayableDirector>();

            GameObject winScreen = Obj("WinScreen", canvas);
            TextMeshProUGUI winnerText = Text("WinnerText", winScreen);
            // Only the win screen's back button is stored in the controller's
            // backToMainMenuButton; the pause screen's button is wired by its listener alone.
            Button winBack = Button("BackToMainMenuButton", winScreen, controller.BackToMainMenu);
            GameObject pauseScreen = Obj("PauseScreen", canvas);
            Text("PausedText", pauseScreen, "PAUSED");
            Button resume = Button("ResumeButton", pauseScreen, controller.ResumeToGame);
            Button("BackToMainMenuButton", pauseScreen, controller.BackToMainMenu);

            // MainClockText and the other timer and count texts start empty, so Show lists them
            // only once the controller writes to them.
            With(controller,
                ("chessBoardGameObject", board), ("mainClockText", Text("MainClockText", canvas)),
                ("whiteTimerText", Text("WhiteTimerText", canvas)), ("blackTimerText", Text("BlackTimerText", canvas)),
                ("winnerText", winnerText), ("whiteWinCountText", Text("WhiteWinCountText", canvas)),
                ("blackWinCountText", Text("BlackWinCountText", canvas)),
                ("whiteDeadPiecesValue", Text("WhiteDeadPiecesValue", canvas)), ("blackDeadPiecesValue", Text("BlackDeadPiecesValue", canvas)),
                ("whiteTurnPanel", whiteTurnPanel), ("blackTurnPanel", blackTurnPanel), ("sceneTransition", transition),
                ("winScreen", winScreen), ("pauseScreen", pauseScreen), ("resumeButton", resume.gameObject),
                ("backToMainMenuButton", winBack.gameObject), ("placeEffectPrefab", placeEffect), ("promEffectPrefab", promEffect));

            GameObject whitePlayer = Obj("WhitePlayer");
            whitePlayer.AddComponent<ChessInput>();
            // The device arrays are read from PlayerData now, so the choose-side menu must have
            // set them before Chess loads. Host.Send reaches a player only if its array holds the
            // sent device.
            host.AddPlayer(whitePlayer, PlayerData.DevicesWhite);
            GameObject blackPlayer = Obj("BlackPlayer");
            blackPlayer.AddComponent<ChessInput>();
            host.AddPlayer(blackPlayer, PlayerData.DevicesBlack);
        }

        private static void FightingScene()
        {
            CameraAndEventSystem();

            GameObject ground = Obj("Ground", x: 0, y: -3.5f);
            ground.tag = "Ground";
            ground.layer = LayerMask.NameToLayer("Ground");
            // With a centred 20 by 1 box at y -3.5, the ground spans x -10 to 10 and y -4 to -3.
            // Show prints its "GR" sprite in cell (0, -4).
            ground.AddComponent<BoxCollider2D>().size = new Vector2(20, 1);
            ground.AddComponent<SpriteRenderer>().sprite = Sprite("GR");

            GameObject hud = Obj("Canvas");
            TextMeshProUGUI magazineText = Text("MagazineText", hud);
            Slider reloadSlider = Slider("ReloadSlider", hud, 0, 1, 0, _ => { });
            // With whole numbers left on, a 0 to 1 slider could only hold 0 or 1.
            reloadSlider.wholeNumbers = false;

            // "Shoot" must match a clip in AudioManager's fightingSounds.
            Gun pistol = With(ScriptableObject.CreateInstance<Gun>(), ("_gunSprite", Sprite("GU")), ("_shootPositionOffset", new Vector3(0.4f, 0, 0)), ("_shootSoundName", "Shoot"));
            GameObject bullet = Obj("Bullet").AsPrefab();
            bullet.AddComponent<SpriteRenderer>().sprite = Sprite("bu");
            bullet.AddComponent<Rigidbody2D>();
            bullet.AddComponent<TrailRenderer>();
            // GetMask("Ground", "Player") sets bits 6 and 7, giving 192. This works only because
            // Register has named those layers.
            With(bullet.AddComponent<Bullet>(), ("layerMask", (LayerMask)LayerMask.GetMask("Ground", "Player")));

            (GameObject white, GameObject whiteRotater) = Fighter("WhiteFighter", -1, true, "WF", ScriptableObject.CreateInstance<FighterStats>(), magazineText, reloadSlider);
            // The gun sits on the white fighter's weapon rotater, so it goes wherever the rotater
            // moves.
            GameObject gun = Obj("Gun", whiteRotater);
            gun.AddComponent<SpriteRenderer>();
            gun.AddComponent<LineRenderer>();
            // The hit-ground effect starts inactive under the gun.
            GameObject hitGround = Obj("HitGroundEffect", gun, active: false);
            hitGround.AddComponent<ParticleSystem>();
            With(gun.AddComponent<GunController>(),
                ("shootPosition", Obj("ShootPosition", gun).transform), ("bullet", bullet.GetComponent<Bullet>()),
                ("particleShoot", Obj("ShootEffect", gun, active: false).AddComponent<ParticleSystem>()),
                ("particleHitGround", hitGround.GetComponent<ParticleSystem>()));
            // The pistol is written after Fighter, into the FighterStats that the white controller
            // exposes as Stats.
            With(white.GetComponent<FighterController>().Stats, ("_gunStats", pistol));

            // In the half-second attack, the hitbox goes on at 0.1 and off at 0.3, so it is live
            // for 0.2 s. DisableAnimator then fires at 0.5, the clip's end.
            AnimationClip attack = new AnimationClip
            {
                name = "Attack", length = 0.5f,
                events = new[]
                {
                    new AnimationEvent { time = 0.1f, functionName = "ActivateHitbox", intParameter = 25 },
                    new AnimationEvent { time = 0.3f, functionName = "DeactivateHitbox" },
                    new AnimationEvent { time = 0.5f, functionName = "DisableAnimator" }
                }
            };
            // The Attack clip reaches the sword only through black's stats, as that fighter's
            // animator controller.
            FighterStats swordStats = With(ScriptableObject.CreateInstance<FighterStats>(), ("_animController", new RuntimeAnimatorController { animationClips = new[] { attack } }));
            (GameObject black, GameObject blackRotater) = Fighter("BlackFighter", 1, false, "BF", swordStats, null, null);
            GameObject sword = Obj("Sword", blackRotater);
            sword.AddComponent<SpriteRenderer>().sprite = Sprite("SW");
            sword.AddComponent<Animator>();
            sword.AddComponent<MeleeWeaponController>();
            // Before any rotation, the hitbox lands at world x 2.2: black fighter at 1, rotater at
            // +0.6, hitbox at another +0.6. As a trigger it reports overlaps without blocking
            // movement.
            GameObject hitbox = Obj("Hitbox", sword, x: 0.6f);
            BoxCollider2D hitboxCollider = hitbox.AddComponent<BoxCollider2D>();
            hitboxCollider.size = new Vector2(1.2f, 1f);
            hitboxCollider.isTrigger = true;
            hitbox.AddComponent<Hitbox>();

            // The fighter objects themselves are the players, so Send finds On-action handlers on
            // the fighter's components and on its children, the weapon included.
            host.AddPlayer(white, PlayerData.DevicesWhite);
            host.AddPlayer(black, PlayerData.DevicesBlack);
        }

        /// <summary>A fighter on the ground, and the weapon rotater that its weapon goes on.</summary>
        private static (GameObject, GameObject) Fighter(string name, float x, bool isWhite, string spriteName, FighterStats stats, TextMeshProUGUI magazineText, Slider reloadSlider)
        {
            // At y -2 with a 2-high centred box, the fighter spans y -3 to -1, so its bottom rests
            // on the ground's top at -3.
            GameObject fighter = Obj(name, x: x, y: -2);
            fighter.tag = "Player";
            fighter.layer = LayerMask.NameToLayer("Player");
            fighter.AddComponent<SpriteRenderer>().sprite = Sprite(spriteName);
            fighter.AddComponent<BoxCollider2D>().size = new Vector2(0.8f, 2f);
            // The black fighter receives null for magazineText and reloadSlider; only the white
            // fighter gets the HUD.
            With(fighter.AddComponent<FighterController>(), ("stats", stats), ("isWhite", isWhite), ("magazineText", magazineText), ("reloadSlider", reloadSlider));
            // The blood effect is created inactive.
            With(fighter.AddComponent<PlayerHealth>(), ("bloodEffect", Obj("BloodEffect", fighter, active: false).AddComponent<ParticleSystem>()));
            // The rotater sits 0.6 to the right of the fighter: world x -0.4 for white and 1.6 for
            // black.
            GameObject rotater = Obj("WeaponRotater", fighter, x: 0.6f);
            rotater.AddComponent<WeaponRotater>();
            return (fighter, rotater);
        }
    }
}
