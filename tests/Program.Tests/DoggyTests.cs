using System;
using System.IO;
using System.Reflection;
using DravaVia;
using Gadgets;
using QuataTor;
using UnityEngine;
using Uurnog;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The dog in Play mode of the World scene as the start builds it, with the keyboard given to the dog in
    /// Settings.xml (its jump on J, its bark on K): the player picks it up and leashes it, the dog joins as the
    /// second player, barks, and notices the player.
    /// </summary>
    public class DoggyTests
    {
        readonly ModeManager modeManager;
        readonly Player player;

        public DoggyTests()
        {
            Host.Reset();
            Start.Scenes.Register();
            string data = Path.Combine(Path.GetTempPath(), "DoggyTests", Guid.NewGuid().ToString());
            Directory.CreateDirectory(data);
            File.WriteAllText(Path.Combine(data, "Settings.xml"), "<Settings><autoAssignControllers>false</autoAssignControllers><doggyController>1</doggyController>"
                + "<doggyKeyboardLayout><moveLeft>F</moveLeft><moveRight>H</moveRight><jump>J</jump><bark>K</bark></doggyKeyboardLayout></Settings>");
            Host.SetDataPath(data);
            Host.LoadScene("World");
            modeManager = Octopus.GetManager<ModeManager>();
            Settle();
            Press("F1");
            Settle();
            player = Octopus.GetManager<SingletonManager>().GetSingleton<Player>();
            Host.RunFrames(60);
        }

        void Settle()
        {
            for (int frame = 0; frame < 600 && (modeManager.GetMode() == ModeManager.Mode.None || modeManager.IsChangingModeOrExiting()); frame++)
                Host.RunFrames(1);
            Host.RunFrames(1);
        }

        static void Press(string key, int frames = 1)
        {
            Host.Execute("press " + key);
            Host.RunFrames(frames);
        }

        Doggy Spawn(float dx)
        {
            Doggy doggy = (Doggy)SpawnableBase.Spawn(Configuration.StringToConfiguration("id=Doggy"), modeManager.currentZone, (Vector2)player.transform.position + new Vector2(dx, 0f));
            Host.RunFrames(30);
            return doggy;
        }

        /// <summary>Picks up the dog beside the player and uses it (leash and join sticker), then the dog's jump.</summary>
        Doggy Join()
        {
            Doggy doggy = Spawn(0.8f);
            Press("DownArrow", 10);
            Press("X", 10);
            Assert.True(doggy.IsWaitingForPlayer2());
            Press("J", 10);
            return doggy;
        }

        [Fact]
        public void TheDogsJumpDuringTheCountdownJoinsTheSecondPlayer()
        {
            Doggy doggy = Join();

            Assert.True(doggy.player2joined);
            Assert.False(doggy.IsWaitingForPlayer2());
            Assert.True(doggy.IsLeashAttached());
            Assert.NotEmpty(modeManager.currentZone.autoDestructingRoot.GetComponentsInChildren<Explosion>());

            // The dog's jump now throws it from the player's arms, and its keys walk it.
            Press("J", 30);
            Assert.False(doggy.IsCarried());
            float x = doggy.transform.position.x;
            Host.Execute("down H");
            Host.RunFrames(20);
            Assert.True(doggy.transform.position.x > x + 0.5f);
        }

        [Fact]
        public void TheDogBarksAgainAfterTheBarkDuration()
        {
            Doggy doggy = Join();

            // Each bark shoots the variation's bullet.
            Press("K");
            Bullet first = modeManager.currentZone.GetComponentInChildren<Bullet>();
            Assert.NotNull(first);
            Host.RunFrames(Mathf.CeilToInt(doggy.barkDuration / Time.deltaTime) + 1);
            Press("K");

            Assert.Contains(modeManager.currentZone.GetComponentsInChildren<Bullet>(), bullet => bullet != first);
        }

        [Fact]
        public void ADogAwayFromThePlayerGetsExcitedWhenThePlayerWalksUp()
        {
            // A floor wide enough that the dog running about cannot fall off it.
            SpawnableTests.Ground(modeManager.currentZone, new Vector2(-50f, -4f), 100, 2);
            Doggy doggy = Spawn(8f);
            StateMachine ai = (StateMachine)typeof(DoggyAIController).GetField("stateMachine", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(doggy.GetComponent<DoggyAIController>());
            const int excited = 3;
            Host.RunFrames(60);
            Assert.NotEqual(excited, ai.GetCurrentState());

            // The player walks up to the dog and keeps beside it as it runs about.
            for (int frame = 0; frame < 900 && ai.GetCurrentState() != excited; frame++)
            {
                float dx = doggy.transform.position.x - player.transform.position.x;
                Host.Execute((dx > 1.5f ? "down" : "up") + " RightArrow");
                Host.Execute((dx < -1.5f ? "down" : "up") + " LeftArrow");
                Host.RunFrames(1);
            }

            Assert.Equal(excited, ai.GetCurrentState());
        }
    }
}
