/*
 * Keeps the top ten scores in memory, in an encrypted file and as a screen of labels with a Back
 * button that pops this state. LoadResources must run first: it creates the labels and the scores
 * array, then reads the file, or writes a blank one when none exists. AddScore inserts a result in
 * rank order, rewrites the file and refreshes the labels. WriteScores and ReadScores share one
 * fixed 256-byte layout, a doubled checksum and an eight-round block cipher driven by the key
 * field.
 */
using System;
using System.IO;

using JalleZo.Game;
using JalleZo.Graphics;
using JalleZo.Common;
using JalleZo.GUI;

namespace CLines {
    class Highscores : IGameState {
        public struct Score {
            public string name;
            public int turns;
            public int time;
            public int score;

            public Score(string name, int turns, int time, int score ) {
                this.name = name;
                this.turns = turns;
                this.time = time;
                this.score = score;
            }

            /// <summary>
            /// Ranks by higher score, then lower time, then fewer turns; for example 500 points
            /// with time 90 beats 500 points with time 120 whatever the turns.
            /// </summary>
            public static bool operator >(Score s1, Score s2) {
                if (s1.score > s2.score) return true;
                else if (s1.score == s2.score) {
                    if (s1.time < s2.time) return true;
                    else if (s1.time == s2.time) {
                        if (s1.turns < s2.turns) return true;
                        else return false;
                    }
                    else return false;
                }
                else return false;
            }

            /// <summary>
            /// Defined as the negation of &gt;, so it is also true for entries that tie on all
            /// three fields.
            /// </summary>
            public static bool operator <(Score s1, Score s2) {
                return !(s1 > s2);
            }

        }

        Score[] scores;
        Gui gui;
        Background background;
        Label highscores;
        /// <summary>
        /// 55 labels: indices 0-4 are the column headings, and row i (1 to 10) uses indices i*5 to
        /// i*5+4, so row 10 uses 50-54.
        /// </summary>
        Label[] scoresL;
        Button back;
        // placeholder key
        uint[] key = {0u, 0u, 0u, 0u};

                public Highscores(Gui gui, Background background){
                    this.gui = gui;
                    this.background = background;
                }

                /// <summary>
                /// Serializes the ten entries into a memory buffer, appends the checksum twice,
                /// then encrypts the buffer in 8-byte blocks into scores.dat, replacing any
                /// existing file. Each entry is 12 name bytes plus three 4-byte ints, 24 bytes;
                /// 10*24 + 2*8 = 256 bytes = 32 blocks, the size ReadScores insists on.
                /// </summary>
                private void WriteScores(){
                    // Encrypt the data
                    MemoryStream ms = new MemoryStream(256);
                    BinaryWriter scoresBW = new BinaryWriter(ms);
                    // Writer and reader share the memory stream, so after writing, one seek back
                    // to 0 lets the reader consume what was written.
                    BinaryReader scoresBR = new BinaryReader(ms);
                    // The checksum adds each name byte shifted by 48 and the three numbers shifted
                    // by 32, 16 and 24; ReadScores must use the same shifts or every file will be
                    // rejected.
                    ulong checksum = 0x5555555555555555ul;
                    // Writing scores
                    for(int i = 0; i < 10; i++){
                        // Each name takes exactly 12 bytes; one byte per char keeps only the low
                        // byte, and longer names are cut to the fixed layout.
                        string tempName = scores[i].name.PadRight(12, ' ').Substring(0, 12);
                        foreach (char c in tempName)  {
                            scoresBW.Write((byte)c);
                            checksum += (ulong)c << 48;
                        }
                        scoresBW.Write(scores[i].turns);
                        checksum += (ulong)scores[i].turns << 32;
                        scoresBW.Write(scores[i].time);
                        checksum += (ulong)scores[i].time << 16;
                        scoresBW.Write(scores[i].score);
                        checksum += (ulong)scores[i].score << 24;
                    }
                    // Writing checksum
                    scoresBW.Write(checksum);
                    scoresBW.Write(checksum);
                    // Pushes any buffered bytes into the memory stream before it is rewound and
                    // read.
                    scoresBW.Flush();
                    scoresBR.BaseStream.Seek(0, SeekOrigin.Begin);
                    // Writing encrypted data
                    FileStream fs = new FileStream(Directories.GetPath("scores.dat"), FileMode.Create);
                    BinaryWriter bw = new BinaryWriter(fs);
                    // Each block is read as two little-endian 32-bit halves, mixed over eight
                    // rounds with key words picked from bits of sum, and written out in the same
                    // order.
                    for (int i = 0; i < 32; i++) {
                        uint a = (uint)scoresBR.ReadInt32();
                        uint b = (uint)scoresBR.ReadInt32();
                        uint sum = 0u, delta = 0x9e3779b9;
                        for (int j = 0; j < 8; j++) {
                            // Within a round a is updated from b, then sum advances by delta, then
                            // b is updated from the new a; ReadScores undoes these steps in
                            // reverse.
                            a += (b << 4 ^ b >> 5) + b
                                 ^ sum + key[sum & 3];
                            sum += delta;
                            b += (a << 4 ^ a >> 5) + a
                                 ^ sum + key[(sum >> 11) & 3];
                        }
                        bw.Write(a);
                        bw.Write(b);
                    }
                    scoresBW.Close();
                    scoresBR.Close();
                    //  Flush and close streams
                    bw.Flush();
                    bw.Close();
                }

                /// <summary>
                /// Decrypts scores.dat into a memory buffer and verifies it before copying anything
                /// into scores; it throws on a wrong length or checksum mismatch, which
                /// LoadResources catches.
                /// </summary>
                private void ReadScores(){
                    // Check length of file
                    FileStream fs = new FileStream(Directories.GetPath("scores.dat"), FileMode.Open);
                    // Anything other than the 256 bytes WriteScores produces cannot hold the 32
                    // whole blocks read below.
                    if (fs.Length != 256) {
                        fs.Close();
                        throw new ZennerixException("Corrupted scores file!");
                    }
                    // Read in data,
                    BinaryReader br = new BinaryReader(fs);
                    MemoryStream ms = new MemoryStream(256);
                    BinaryWriter scoresBW = new BinaryWriter(ms);
                    BinaryReader scoresBR = new BinaryReader(ms);
                    // Decrypt
                    for (int i = 0; i < 32; i++) {
                        uint a = (uint)br.ReadInt32();
                        uint b = (uint)br.ReadInt32();
                        // Starting sum at eight times delta matches the value it reached after the
                        // eight encrypting rounds; each round then runs backwards: b first, sum
                        // back by delta, then a.
                        uint delta = 0x9e3779b9, sum = delta * 8;
                        for (int j = 0; j < 8; j++) {
                            b -= (a << 4 ^ a >> 5) + a
                                 ^ sum + key[(sum >> 11) & 3];
                            sum -= delta;
                            a -= (b << 4 ^ b >> 5) + b
                                 ^ sum + key[sum & 3];
                        }
                        scoresBW.Write(a);
                        scoresBW.Write(b);
                    }
                    br.Close();
                    scoresBR.BaseStream.Seek(0, SeekOrigin.Begin);
                    // Verify checksum
                    ulong newChecksum = 0x5555555555555555ul;
                    // Recomputes the checksum over the decrypted bytes in the same order and with
                    // the same shifts WriteScores used.
                    for (int i = 0; i < 10; i++) {
                        for (int j = 0; j < 12; j++) {
                            newChecksum += (ulong)scoresBR.ReadByte() << 48;
                        }
                        newChecksum += (ulong)scoresBR.ReadInt32() << 32;
                        newChecksum += (ulong)scoresBR.ReadInt32() << 16;
                        newChecksum += (ulong)scoresBR.ReadInt32() << 24;
                    }
                    ulong oldChecksum1 = (ulong)scoresBR.ReadInt64();
                    ulong oldChecksum2 = (ulong)scoresBR.ReadInt64();
                    // Both stored copies must agree with each other and with the recomputed sum.
                    if (oldChecksum1 != oldChecksum2 || newChecksum != oldChecksum1) {
                        throw new ZennerixException("Corrupted scores file!");
                    }
                    // Extract data
                    scoresBR.BaseStream.Seek(0, SeekOrigin.Begin);
                    for (int i = 0; i < 10; i++) {
                        scores[i].name = new string(scoresBR.ReadChars(12));
                        // Removes the space padding WriteScores added to reach 12 characters.
                        scores[i].name = scores[i].name.TrimEnd(' ');
                        scores[i].turns = scoresBR.ReadInt32();
                        scores[i].time = scoresBR.ReadInt32();
                        scores[i].score = scoresBR.ReadInt32();
                    }
                }

                /// <summary>
                /// Refreshes only the texts of the row labels created in LoadResources, after the
                /// table changes.
                /// </summary>
                private void UpdateLabels(){
                    for (int i = 1; i <= 10; i++) {
                        int offset = i * 5;
                        scoresL[offset].text = i.ToString() + ".";
                        scoresL[offset + 1].text = scores[i - 1].name;
                        scoresL[offset + 2].text = scores[i - 1].turns.ToString();
                        scoresL[offset + 3].text = Timer.TimeToString(scores[i - 1].time);
                        scoresL[offset + 4].text = scores[i - 1].score.ToString();
                    }
                }

        public bool IsHighscore(Score s) {
            // True only when s ranks strictly above the tenth entry; a full tie does not qualify.
            return (s > scores[9]);
        }

        public int GetHighscore() {
            return scores[0].score;
        }

        /// <summary>
        /// Overwrites the tenth entry with s and bubbles it upward while it outranks the entry
        /// above. For example, if s beats indices 8 and 7 but not 6, it swaps 9 with 8, then 8 with
        /// 7, and stops at index 7; the break at 0 keeps the loop from reaching index -1.
        /// </summary>
        public void AddScore(Score s) {
            if (s < scores[9]) return;

            scores[9] = s;
            int current = 9;
            while (scores[current] > scores[current - 1]) {
                Score temp = scores[current - 1];
                scores[current - 1] = scores[current];
                scores[current] = temp;
                current--;
                if (current == 0) break;
            }

            // A failed write is only logged; the in-memory table and labels still update.
            try {
                WriteScores();
            }catch {
                Logger.Send("Unable to write scores. Check read-only flag");
            }
            UpdateLabels();
        }

        public void LoadResources(GameManager manager) {
            highscores = gui.CreateLabel(new URect(0, 80, 1024, 20), "Highscores:");
            back = gui.CreateButton(new URect(384, 660, 256, 64), "Back");
            scores = new Score[10];
            scoresL = new Label[55];
            scoresL[0] = gui.CreateLabel(new URect(260, 140, 40, 20), "Nr.");
            scoresL[1] = gui.CreateLabel(new URect(340, 140, 100, 20), "Name");
            scoresL[2] = gui.CreateLabel(new URect(480, 140, 100, 20), "Turns");
            scoresL[3] = gui.CreateLabel(new URect(580, 140, 100, 20), "Time");
            scoresL[4] = gui.CreateLabel(new URect(680, 140, 100, 20), "Score");

            // Blank entries are the fallback when the file is missing or unreadable.
            for(int i = 0; i < 10; i++){
                scores[i].name = "";
                scores[i].turns = 0;
                scores[i].time = 0;
                scores[i].score = 0;
            }
            if (File.Exists(Directories.GetPath("scores.dat"))) {
                // A corrupt or wrong-sized file resets the scores to the ten blank entries.
                try {
                    ReadScores();
                }catch {
                    Logger.Send("Unable to read scores. Scores are reset");
                    for (int i = 0; i < 10; i++)
                        scores[i] = new Score("", 0, 0, 0);
                }
            }
            else {
                // With no file yet, the blank table is written so a later start finds a file of
                // the expected layout.
                try {
                    WriteScores();
                }catch {
                    Logger.Send("Unable to write scores. Check read-only flag");
                }
            }

            for (int i = 1; i <= 10; i++) {
                int offset = i * 5;
                // Rows sit 40 units apart: row 1 at y=200, row 10 at y=560, below the headings at
                // y=140.
                scoresL[offset] = gui.CreateLabel(new URect(260, 160 + i * 40, 40, 20), i.ToString() + ".");
                scoresL[offset + 1] = gui.CreateLabel(new URect(340, 160 + i * 40, 100, 20), scores[i - 1].name);
                scoresL[offset + 2] = gui.CreateLabel(new URect(480, 160 + i * 40, 100, 20), scores[i - 1].turns.ToString());
                scoresL[offset + 3] = gui.CreateLabel(new URect(580, 160 + i * 40, 100, 20), Timer.TimeToString(scores[i - 1].time));
                scoresL[offset + 4] = gui.CreateLabel(new URect(680, 160 + i * 40, 100, 20), scores[i - 1].score.ToString());
            }
        }

        public void Run(GameManager manager) {
            GameServices.mouse.Update();
            // When the device is not available the whole frame is skipped before any drawing
            // begins.
            if (!GameServices.videoDriver.EnsureDevice())
                return;
            
            GameServices.videoDriver.BeginScene();
            background.Render();

            gui.GuiManager.BeginGui();
            gui.GuiManager.DoLabel(highscores);
            // All 55 labels, headings included, are drawn between BeginGui and EndGui each frame.
            for(int i = 0; i < 55; i++){
                gui.GuiManager.DoLabel(scoresL[i]);
            }
            if (gui.GuiManager.DoButton(back)) {
                manager.PopState();
            }
            gui.GuiManager.EndGui();
            gui.DoPointer();
            GameServices.videoDriver.EndScene();
        }

    }
}
