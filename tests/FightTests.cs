/*
 * Checks the fight scene that a capture opens: both fighters, guns and bullets, the sword, health,
 * and what the result does to the board. White fights with mouse commands and black with pad1. The
 * chess board, win counts and turn are read after the scene returns to Chess. Some tests widen
 * colliders or change a private gun field through reflection to set up a case.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Chess.Backend;
using Player.HealthSystem;
using UnityEngine;
using WeaponSystem.GunSystem;
using Xunit;

namespace Game.Tests
{
    public class FightTests : HostTest
    {
        // White's pawn on e4 and black's on d5 can take each other.
        private const string PawnsFacing = "4k3/8/8/3p4/4P3/8/8/4K3 {0} - - 0 1 300 300 0 0";

        /// <summary>
        /// Starts from the given position, or from the two facing pawns with the chosen side to
        /// move. It then plays the capture and waits 1.1 s for the fight scene; by default white
        /// takes 36 → 27 and black 27 → 36.
        /// </summary>
        private void Capture(bool white, string fen = null, int from = -1, int to = -1)
        {
            StartFrom(fen ?? string.Format(PawnsFacing, white ? "w" : "b"));
            Move(white, from >= 0 ? from : white ? 36 : 27, to >= 0 ? to : white ? 27 : 36);
            Run("wait 1.1", "show");
            Assert.StartsWith("Fighting_", Scene);
        }

        private static PlayerHealth Health(string fighter) => GameObject.Find(fighter).GetComponent<PlayerHealth>();

        /// <summary>
        /// Active objects that carry a Bullet component, that is, bullets still in flight.
        /// </summary>
        private static List<Bullet> FlyingBullets => Engine.AllObjects().Where(go => go.activeInHierarchy).Select(go => go.GetComponent<Bullet>()).Where(b => b != null).ToList();

        /// <summary>
        /// Black faces left and swings four times, 0.6 s apart. At 25 damage a hit, as the sword
        /// test shows, four hits remove all 100 health of the white fighter.
        /// </summary>
        private void SwordWins()
        {
            Run("send pad1 Look -1 0");
            for (int i = 0; i < 4; i++) Run("send pad1 Attack", "wait 0.6");
        }

        [Fact]
        public void GunFightWonKeepsTheCaptureAndCountsTheWin()
        {
            Capture(white: true);
            // A fresh fight starts with a full magazine of ten.
            Assert.Equal("10 / 10", Text("MagazineText"));

            Run("send mouse Look 1 -2", "send mouse Fire hold", "wait 0.05");
            Transform gun = GameObject.Find("Gun").transform;
            // 0.05 s after firing, recoil has pushed the gun back.
            Assert.True(gun.position.x < gun.parent.position.x, "recoil pushes the gun back toward the fighter");
            Run("wait 0.15");
            // 0.2 s after the shot, the gun is back at its parent's x position.
            Assert.Equal(gun.parent.position.x, gun.position.x);
            Assert.Equal("9 / 10", Text("MagazineText"));
            // One bullet took 20 of the black fighter's 100 health.
            Assert.Equal(80, Health("BlackFighter").Health);
            LineRenderer aimLine = GameObject.Find("Gun").GetComponent<LineRenderer>();
            Assert.Equal(aimLine.GetPosition(0).y, aimLine.GetPosition(1).y, 3);
            // The aim line is horizontal and 20 units long.
            Assert.Equal(20f, aimLine.GetPosition(1).x - aimLine.GetPosition(0).x, 3);

            // Holding fire longer, five hits of 20 empty black's health, the fight ends and the
            // chess music returns.
            string shown = Run("wait 3.8", "send mouse Fire release", "wait 2", "show");
            Assert.Equal("Chess", Scene);
            Assert.Contains("sounds: Shoot, Shoot, Shoot, Shoot, Shoot, ChessMusic", shown);
            // The attacker won, so the white pawn keeps d5, e4 is empty, black is to move and
            // white's win is counted.
            Assert.Equal("1", Square(27));
            Assert.Null(Square(36));
            Assert.False(ChessBoard.Board.WhitesTurn);
            Assert.Equal("1", Text("WhiteWinCountText"));
        }

        [Fact]
        public void EmptyMagazineReloadsWithTheSliderAndTheSound()
        {
            Capture(white: true);
            // Aiming up and left misses, and holding fire for about 4.6 s empties the magazine.
            Run("send mouse Look -1 5", "send mouse Fire hold", "wait 4.6", "send mouse Fire release");
            Assert.Equal("0 / 10", Text("MagazineText"));
            Assert.True(Active("ReloadSlider"));

            // The reload sound has played 0.4 s into the reload; 0.7 s later the magazine is full
            // and the slider hidden.
            Assert.Contains("Reload", Run("wait 0.4", "show"));
            Run("wait 0.7");
            Assert.Equal("10 / 10", Text("MagazineText"));
            Assert.False(Active("ReloadSlider"));
            Assert.Equal(100, Health("BlackFighter").Health);

            // Three bullets a shot: the fourth shot has one round left and fires only that one.
            typeof(Gun).GetField("_bulletsPerShot", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(GameObject.Find("WhiteFighter").GetComponent<Player.CharacterController.FighterController>().Stats.GunStats, 3);
            Run("send mouse Fire hold", "wait 2", "send mouse Fire release");
            Assert.Equal("0 / 10", Text("MagazineText"));
        }

        [Fact]
        public void BulletsHitTheGroundAtThePredictedPointOrVanishAfterTheirLifetime()
        {
            Capture(white: true);
            // Aimed straight down, the bullet strikes the ground at y = -3 a little left of
            // centre. It plays the hit effect and sound and is removed.
            Run("send mouse Look 0 -3.5", "send mouse Fire hold", "wait 0.1", "send mouse Fire release");
            ParticleSystem hitEffect = GameObject.Find("HitGroundEffect").GetComponent<ParticleSystem>();
            Assert.True(hitEffect.isPlaying);
            Assert.Equal(-3f, hitEffect.transform.position.y, 3);
            Assert.InRange(hitEffect.transform.position.x, -0.5f, -0.2f);
            Assert.Empty(FlyingBullets);
            Assert.Contains("BulletHitsGround", Run("show"));

            // A bullet fired up and left is still flying 0.9 s after release and gone 0.2 s later,
            // once its lifetime has ended.
            Run("send mouse Look -1 5", "wait 0.5", "send mouse Fire hold", "wait 0.05", "send mouse Fire release", "wait 0.9");
            Assert.Single(FlyingBullets);
            Run("wait 0.2");
            Assert.Empty(FlyingBullets);
        }

        [Fact]
        public void ShooterIsNotHurtByItsOwnBullets()
        {
            Capture(white: true);
            // The widened collider makes the white fighter's bullets start inside its own box.
            GameObject.Find("WhiteFighter").GetComponent<BoxCollider2D>().size = new Vector2(3f, 2f);

            Run("send mouse Look 1 -2", "send mouse Fire hold", "wait 1.2");
            Assert.Equal(100, Health("WhiteFighter").Health);
            // Three hits of 20 reached black, and none hurt the shooter.
            Assert.Equal(40, Health("BlackFighter").Health);
        }

        [Fact]
        public void AimToTheLeftFlipsTheGunAndShootsLeft()
        {
            Capture(white: true);
            // Aiming left mirrors the weapon rotater to x = -1.6 and turns it 180 degrees about y.
            Run("send mouse Look -5 -2", "wait 0.1");
            Transform rotater = GameObject.Find("WeaponRotater").transform;
            Assert.Equal(-1.6f, rotater.position.x, 3);
            Assert.Equal(180f, rotater.eulerAngles.y, 3);

            Run("send mouse Fire hold", "wait 0.1");
            // The bullet then flies left, past x = -3.
            Assert.True(FlyingBullets.Single().transform.position.x < -3f);
        }

        [Fact]
        public void SwordEventsSwitchTheHitboxWhichHurtsOnlyTheOtherFighter()
        {
            Capture(white: false);
            // The hitbox is widened so the swing reaches the white fighter.
            Engine.AllObjects().Single(go => go.name == "Hitbox").GetComponent<BoxCollider2D>().size = new Vector2(4f, 1f);
            // A second attack 0.15 s into the swing plays no second sword sound.
            Assert.Contains("sounds: Sword\n", Run("send pad1 Look -1 0", "send pad1 Attack", "wait 0.15", "send pad1 Attack", "show"));
            Assert.True(Active("Hitbox"));

            // The hitbox is on during the swing and off 0.2 s later, after dealing 25 to white
            // only.
            Run("wait 0.2");
            Assert.False(Active("Hitbox"));
            Assert.Equal(75, Health("WhiteFighter").Health);
            Assert.Equal(100, Health("BlackFighter").Health);
            // The blood turns with the swing, to the left, as for a bullet flying left.
            Transform blood = Engine.AllObjects().Single(go => go.name == "BloodEffect" && go.transform.parent.name == "WhiteFighter").transform;
            Assert.True(Vector3.Angle(Quaternion.Euler(180, -90, 90) * Vector3.forward, blood.rotation * Vector3.forward) < 1f);
            // The sword's animator runs during the swing and is disabled once it ends.
            Animator animator = GameObject.Find("Sword").GetComponent<Animator>();
            Assert.True(animator.enabled);
            Run("wait 0.2");
            Assert.False(animator.enabled);
        }

        [Fact]
        public void LostFightUndoesTheCaptureAndPassesTheTurn()
        {
            Capture(white: true);
            // Black wins the fight started by white's capture.
            SwordWins();
            Run("wait 0.1");

            // Back on the board the capture is undone: the white pawn is on e4 again, the black
            // pawn stays on d5, the turn passes to black and black's win is counted.
            Assert.Equal("Chess", Scene);
            Assert.Equal("1", Square(36));
            Assert.Equal("-1", Square(27));
            Assert.False(ChessBoard.Board.WhitesTurn);
            Assert.Equal("1", Text("BlackWinCountText"));
        }

        [Fact]
        public void FightWonAgainstTheKingEndsTheGame()
        {
            // The black queen on d1 (59) takes the white king on e1 (60).
            Capture(white: false, fen: "4k3/8/8/8/8/8/8/3qK3 b - - 0 1 300 300 0 0", from: 59, to: 60);
            SwordWins();
            Run("wait 0.1");

            Assert.Equal("Chess", Scene);
            Assert.Equal("Black Won", Text("WinnerText"));
            // Winning the fight for the king declares black the winner, and the win count stays 0.
            Assert.Equal(0, ChessData.Instance.BlackWinCount);
        }
    }
}
