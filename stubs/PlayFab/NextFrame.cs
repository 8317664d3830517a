// Stand-in helper for the service stand-ins (plain): answers queued now are delivered on a later
// frame, from the engine stand-in's player loop (PlayerLoop.AfterUpdate).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace StubServices {
    internal static class NextFrame {
        private struct Pending {
            public int Frame;
            public Action Answer;
        }

        private static readonly List<Pending> ms_pending = new List<Pending>();

        public static void Post(Action answer) {
            ms_pending.Add(new Pending { Frame = PlayerLoop.FrameCount, Answer = answer });
            // Removed and added again so there is exactly one subscription, even after a reset.
            PlayerLoop.AfterUpdate -= Run;
            PlayerLoop.AfterUpdate += Run;
        }

        private static void Run() {
            int frame = PlayerLoop.FrameCount;
            // Answers from before PlayerLoop.Reset (the frame count went back) are dropped.
            List<Pending> due = ms_pending.FindAll(p => p.Frame < frame);
            ms_pending.RemoveAll(p => p.Frame != frame);

            foreach (Pending p in due) {
                try {
                    p.Answer();
                } catch (Exception e) {
                    Debug.LogError(e.ToString());
                }
            }

            if (ms_pending.Count == 0) {
                PlayerLoop.AfterUpdate -= Run;
            }
        }
    }
}
