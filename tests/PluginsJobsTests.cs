using System;
using System.Linq;
using System.Runtime.InteropServices;
using Ixtarex.VSS;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The plug-ins, the sound and the cinematics at work in the booted game (BootedGame: the server stand-ins,
    /// the age gate answered, the HUD up on the player's base level).
    /// </summary>
    [Collection("GameApplication")]
    public class PluginsJobsTests
    {
        // The sound device stand-in's record of what it was handed (the program has no call that reads it).
        [DllImport("NativeVSSFramework")]
        private static extern IntPtr VSSStandIn_GetRecord();

        private static string SoundRecord() => Marshal.PtrToStringUTF8(VSSStandIn_GetRecord());

        [Fact]
        public void TheAgeGatesAcceptSoundReachesTheSoundDeviceInTheWorldsAudioContext()
        {
            int before = SoundRecord().Length;
            BootedGame.Play(async game =>
            {
                var context = game.World.GetGlobalComponent<AudioContextComponent>();
                var global = game.World.GetGlobalComponent<AudioGlobalActorComponent>();
                string played = SoundRecord().Substring(before);

                Assert.Contains($"context {context.Id} global actor {context.GlobalActorId}\n", played);
                Assert.Equal(context.GlobalActorId, global.Id);
                Assert.Contains($"action {VoxSoundSystemFramework.actionLabeltoGUID["Play_sfx_ag_accept"]} actor {global.Id} event ", played);
                await game.Frames(0);
            });
        }
    }
}
