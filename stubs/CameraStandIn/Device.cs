// CameraStandIn device state: part of the plain stand-in for the camera device, not the device; it
// keeps the camera's state in memory and computes every HTTP and SIO reply from the requests it got.
// See Camera.cs.

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace CameraStandIn
{
    /// <summary>An HTTP reply: status, content type and body.</summary>
    internal sealed class Reply
    {
        public int Status = 200;
        public string ContentType = "text/plain";
        public byte[] Body = new byte[0];

        public static Reply Text(string body) => new Reply { Body = Encoding.ASCII.GetBytes(body) };

        public static Reply Error(int status) => new Reply { Status = status, Body = Encoding.ASCII.GetBytes(status + "\r\n") };
    }

    /// <summary>One movable axis: position, limits, an optional continuous move and a move count.</summary>
    internal sealed class Axis
    {
        public readonly string Key;
        public readonly int Min, Max, Home, Speed;
        public readonly string[] Words;
        public bool AdminSet;
        public int Count;
        private int value;
        private int direction;
        private long since;

        /// <param name="words">Word for the positive direction, the negative direction, and stop.</param>
        public Axis(string key, int min, int max, int home, int speed, params string[] words)
        {
            Key = key;
            Min = min;
            Max = max;
            Home = home;
            Speed = speed;
            Words = words;
            value = home;
        }

        public int Clamp(long v) => (int)Math.Max(Min, Math.Min(Max, v));

        /// <summary>Current position: a running move has advanced Speed per second since it started.</summary>
        public int Value(long nowMs) => direction == 0 ? value : Clamp(value + direction * Speed * (nowMs - since) / 1000);

        /// <summary>Moves to a number at once (clamped); reported with <c>==</c> afterwards.</summary>
        public int MoveTo(long v)
        {
            value = Clamp(v);
            direction = 0;
            AdminSet = true;
            Count++;
            return value;
        }

        /// <summary>Starts a continuous move (+1/-1) or stops one (0).</summary>
        public void Drive(int newDirection, long nowMs)
        {
            if (direction == 0 && newDirection == 0)
                return;
            value = Value(nowMs);
            since = nowMs;
            direction = newDirection;
            AdminSet = false;
            if (newDirection != 0)
                Count++;
        }

        /// <summary>Stops and puts the axis at <paramref name="v"/> as the camera's own value.</summary>
        public void Reset(int v)
        {
            value = v;
            direction = 0;
            AdminSet = false;
        }
    }

    /// <summary>The camera's state in memory and the answers computed from it.</summary>
    internal sealed class Device
    {
        private const string Prefix = "/-wvhttp-01-/";
        private static readonly string[] SettingKeys =
        {
            "c.1.is", "c.1.exp", "c.1.ae.brightness", "c.1.ae.brightness.list", "c.1.focus", "c.1.focus.list",
            "c.1.focus.action", "c.1.dn.focus", "c.1.dn.focus.value",
        };
        private static readonly Dictionary<string, string[]> Choices = new Dictionary<string, string[]>
        {
            { "c.1.exp", new[] { "auto", "manual" } },
            { "c.1.focus", new[] { "auto", "manual", "infinity" } },
            { "c.1.focus.action", new[] { "oneshot", "near", "far", "stop" } },
            { "c.1.is", new[] { "nois", "opticalis", "electronicis", "on" } },
            { "c.1.dn.focus", new[] { "compensation", "oneshotaf" } },
        };
        private static readonly int[] BrightnessList = { -8, -6, -4, -2, 0, 2, 4, 6, 8 };
        private const int ZoomDigital = 600;
        private const int ZoomStepTele = 0x1280;

        private readonly object sync = new object();
        private readonly CameraOptions options;
        private readonly Stopwatch clock = Stopwatch.StartNew();
        private readonly Random random = new Random();
        private readonly HashSet<string> sessions = new HashSet<string>();
        private readonly Dictionary<string, string> settings = new Dictionary<string, string>();
        private readonly HashSet<string> adminSet = new HashSet<string>();
        private readonly Axis[] axes =
        {
            new Axis("pan", -17000, 17000, 0, 3000, "right", "left", "stop"),
            new Axis("tilt", -9000, 9000, 0, 3000, "up", "down", "stop"),
            new Axis("rotate", -17500, 17500, 0, 3000, "cw", "ccw", "stop"),
            new Axis("zoom", 200, 6000, 6000, 2000, "Wide", "Tele", "Stop"),
        };
        private string controller;
        private int sessionCounter;
        private byte sioMode;
        private bool lastSioWasWrite;
        private byte echoPage, echoValue;

        public Device(CameraOptions options)
        {
            this.options = options;
            settings["c.1.is"] = "nois";
            settings["c.1.exp"] = "manual";
            settings["c.1.ae.brightness"] = "0";
            settings["c.1.ae.brightness.list"] = string.Join(",", BrightnessList);
            settings["c.1.focus"] = "auto";
            settings["c.1.focus.list"] = "auto,manual,infinity";
            settings["c.1.focus.action"] = "stop";
            settings["c.1.dn.focus"] = "compensation";
            settings["c.1.dn.focus.value"] = "35";
        }

        private long Now => clock.ElapsedMilliseconds;

        /// <summary>M series and China spec models share the page 81 layout.</summary>
        private bool LikeM => options.MSeries || options.ChinaSpec;

        /// <summary>Answers a <c>/-wvhttp-01-/</c> request (authentication already checked).</summary>
        public Reply Handle(string path, List<KeyValuePair<string, string>> query)
        {
            if (!path.StartsWith(Prefix, StringComparison.Ordinal))
                return Reply.Error(404);
            string name = path.Substring(Prefix.Length);
            lock (sync)
            {
                switch (name)
                {
                    case "open.cgi":
                        if (query.Count != 0)
                            return Reply.Error(400);
                        string id;
                        do
                        {
                            id = (++sessionCounter).ToString("x4") + random.Next(0x10000000).ToString("x7");
                        }
                        while (sessions.Contains(id));
                        sessions.Add(id);
                        return Reply.Text("s:=" + id + "\r\n");
                    case "diagnose.cgi":
                        return query.Count != 0 ? Reply.Error(400) : Reply.Text(Diagnose());
                    case "PlatformReset":
                        int cameraId;
                        if (query.Any(p => p.Key != "camera_id" || !int.TryParse(p.Value, out cameraId)))
                            return Reply.Error(400);
                        foreach (var axis in axes)
                            axis.Reset(axis.Key == "zoom" ? axis.Max : axis.Home);
                        return Reply.Text(string.Empty);
                    case "claim.cgi":
                    case "yield.cgi":
                    case "close.cgi":
                    case "info.cgi":
                    case "control.cgi":
                    case "angle.cgi":
                    case "image.cgi":
                        return WithSession(name, query);
                    default:
                        return Reply.Error(404);
                }
            }
        }

        private Reply WithSession(string name, List<KeyValuePair<string, string>> query)
        {
            var s = query.Where(p => p.Key == "s").ToList();
            if (s.Count != 1 || s[0].Value == null || !sessions.Contains(s[0].Value))
                return Reply.Error(404);
            string session = s[0].Value;
            var rest = query.Where(p => p.Key != "s").ToList();
            bool plain = name != "control.cgi" && name != "angle.cgi";
            if (plain && rest.Count != 0)
                return Reply.Error(400);
            switch (name)
            {
                case "claim.cgi":
                    controller = session;
                    return Reply.Text("s.control:=enabled\r\n");
                case "yield.cgi":
                    if (controller == session)
                        controller = null;
                    return Reply.Text("s.control:=disabled\r\n");
                case "close.cgi":
                    sessions.Remove(session);
                    if (controller == session)
                        controller = null;
                    return Reply.Text(string.Empty);
                case "info.cgi":
                    return Reply.Text(Info(session));
                case "image.cgi":
                    return new Reply { ContentType = "image/jpeg", Body = Picture() };
            }
            if (controller != session)
                return Reply.Error(409);
            return name == "control.cgi" ? Control(rest) : AngleRequest(rest);
        }

        private static string Line(string key, bool admin, object value) =>
            key + (admin ? "==" : ":=") + Convert.ToString(value, CultureInfo.InvariantCulture) + "\r\n";

        private string Info(string session)
        {
            var text = new StringBuilder();
            text.Append(Line("s.control", false, controller == session ? "enabled" : "disabled"));
            text.Append(Line("s.hardware", false, options.MSeries ? "M-StandIn" : "StandIn"));
            text.Append(Line("s.hwid", false, options.Hwid));
            text.Append(Line("s.spec", false, options.ChinaSpec ? "CN" : "STD"));
            long now = Now;
            foreach (var axis in axes)
            {
                string key = "c.1." + axis.Key;
                text.Append(Line(key, axis.AdminSet, axis.Value(now)));
                text.Append(Line(key + ".limit.min", false, axis.Min));
                text.Append(Line(key + ".limit.max", false, axis.Max));
            }
            text.Append(Line("c.1.zoom.d", false, ZoomDigital));
            foreach (string key in SettingKeys)
                text.Append(Line(key, adminSet.Contains(key), settings[key]));
            return text.ToString();
        }

        private string Diagnose()
        {
            int moves = axes.Sum(a => a.Count);
            var text = new StringBuilder();
            text.Append(Line("c.1.temperature", false, 300 + Math.Min(moves / 10, 40)));
            foreach (var axis in axes)
                text.Append(Line("c.1." + axis.Key + ".count", false, axis.Count));
            return text.ToString();
        }

        /// <summary>Checks and normalizes a control.cgi value; null if the key or value is not accepted.</summary>
        private static string Normalize(string key, string value)
        {
            if (value == null)
                return null;
            string[] words;
            if (Choices.TryGetValue(key, out words))
                return words.FirstOrDefault(w => w.Equals(value, StringComparison.OrdinalIgnoreCase));
            long number;
            if (!long.TryParse(value, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out number))
                return null;
            if (key == "c.1.ae.brightness")
                return Math.Max(BrightnessList[0], Math.Min(BrightnessList[BrightnessList.Length - 1], number)).ToString(CultureInfo.InvariantCulture);
            if (key == "c.1.dn.focus.value")
                return Math.Max(short.MinValue, Math.Min(short.MaxValue, number)).ToString(CultureInfo.InvariantCulture);
            return null;
        }

        private Reply Control(List<KeyValuePair<string, string>> pairs)
        {
            var values = pairs.Select(p => Normalize(p.Key, p.Value)).ToList();
            if (values.Contains(null))
                return Reply.Error(400);
            var text = new StringBuilder();
            for (int i = 0; i < pairs.Count; i++)
            {
                settings[pairs[i].Key] = values[i];
                adminSet.Add(pairs[i].Key);
                text.Append(Line(pairs[i].Key, false, values[i]));
            }
            return Reply.Text(text.ToString());
        }

        private Reply AngleRequest(List<KeyValuePair<string, string>> pairs)
        {
            // Everything is checked first so a bad request changes nothing.
            var moves = new List<Tuple<Axis, long?, int>>();
            foreach (var pair in pairs)
            {
                var axis = axes.FirstOrDefault(a => a.Key == pair.Key);
                if (axis == null || pair.Value == null)
                    return Reply.Error(400);
                long number;
                int word = Array.FindIndex(axis.Words, w => w.Equals(pair.Value, StringComparison.OrdinalIgnoreCase));
                if (word >= 0)
                    moves.Add(Tuple.Create(axis, (long?)null, word == 0 ? 1 : word == 1 ? -1 : 0));
                else if (long.TryParse(pair.Value, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out number))
                    moves.Add(Tuple.Create(axis, (long?)number, 0));
                else
                    return Reply.Error(400);
            }
            var text = new StringBuilder();
            long now = Now;
            for (int i = 0; i < moves.Count; i++)
            {
                var axis = moves[i].Item1;
                if (moves[i].Item2.HasValue)
                    text.Append(Line("c.1." + axis.Key, false, axis.MoveTo(moves[i].Item2.Value)));
                else
                {
                    axis.Drive(moves[i].Item3, now);
                    text.Append(Line("c.1." + axis.Key, false, pairs[i].Value));
                }
            }
            return Reply.Text(text.ToString());
        }

        /// <summary>Reboot: sessions and control dropped, moves stopped, every value the camera's own again.</summary>
        public void Reboot()
        {
            lock (sync)
            {
                sessions.Clear();
                controller = null;
                long now = Now;
                foreach (var axis in axes)
                    axis.Reset(axis.Value(now));
                adminSet.Clear();
                lastSioWasWrite = false;
                echoPage = echoValue = 0;
            }
        }

        /// <summary>A 320x240 JPEG showing the current position.</summary>
        private byte[] Picture()
        {
            long now = Now;
            int[] v = axes.Select(a => a.Value(now)).ToArray();
            using (var bitmap = new Bitmap(320, 240))
            using (var g = Graphics.FromImage(bitmap))
            using (var font = new Font(FontFamily.GenericSansSerif, 14f, GraphicsUnit.Pixel))
            using (var memory = new MemoryStream())
            {
                int shade = 40 + (v[0] - axes[0].Min) * 120 / (axes[0].Max - axes[0].Min);
                g.Clear(Color.FromArgb(shade, 60, 90));
                // A cross that follows pan and tilt, as a hint of where the camera looks.
                int x = 160 + v[0] * 150 / axes[0].Max, y = 120 - v[1] * 110 / axes[1].Max;
                g.DrawLine(Pens.Yellow, x - 10, y, x + 10, y);
                g.DrawLine(Pens.Yellow, x, y - 10, x, y + 10);
                for (int i = 0; i < axes.Length; i++)
                {
                    g.DrawString(axes[i].Key + " " + v[i].ToString(CultureInfo.InvariantCulture), font, Brushes.White, 12, 12 + 22 * i);
                }
                bitmap.Save(memory, ImageFormat.Jpeg);
                return memory.ToArray();
            }
        }

        /// <summary>Status records F8 then 81, 512 bytes each, computed from the current state.</summary>
        public byte[] SioPages()
        {
            lock (sync)
            {
                var pages = new byte[1024];
                Header(pages, 0, 0xF8);
                var zoom = axes[3];
                int z = Math.Max(ZoomDigital, Math.Min(zoom.Max, zoom.Value(Now)));
                int step = (zoom.Max - z) * ZoomStepTele / (zoom.Max - ZoomDigital);
                pages[18] = (byte)(step >> 8);
                pages[19] = (byte)step;
                Header(pages, 512, 0x81);
                pages[512 + (LikeM ? 0x10 : 0x14)] = sioMode;
                int echo = 512 + (LikeM ? 4 : 8);
                pages[echo] = echoPage;
                pages[echo + 1] = echoValue;
                return pages;
            }
        }

        private static void Header(byte[] pages, int at, byte sid)
        {
            pages[at] = sid;
            pages[at + 2] = 508 >> 8;
            pages[at + 3] = 508 & 0xFF;
        }

        /// <summary>Applies one SIO command (the bytes after its length byte).</summary>
        public void SioCommand(byte[] c)
        {
            lock (sync)
            {
                bool write = c.Length >= 3 && c[0] == 0x80 && c[1] == 0x10 && c[2] == 0xE1;
                if (write && c.Length == 7 && c[3] == 0x00 && c[4] == 0xE7 && c[5] == 0x01)
                    sioMode = c[6];
                else if (write && c.Length == 8 && c[3] == 0x10 && c[4] == 0x14 && c[5] == 0x02)
                {
                    settings["c.1.dn.focus.value"] = ((short)(c[6] << 8 | c[7])).ToString(CultureInfo.InvariantCulture);
                    adminSet.Remove("c.1.dn.focus.value");
                }
                else if (c.Length == 4 && c[0] == 0x80 && c[1] == 0x08 && c[2] == 0x07 && c[3] == 0x06)
                {
                    // Adjust page: echoes the page byte of the write just before it, and 2.
                    echoPage = lastSioWasWrite ? (byte)0xE1 : (byte)0;
                    echoValue = lastSioWasWrite ? (byte)2 : (byte)0;
                    lastSioWasWrite = false;
                    return;
                }
                else
                {
                    // Other commands (84 01 .., 80 08 07 10, 80 10 E0 ..) are accepted without effect.
                    return;
                }
                echoPage = echoValue = 0;
                lastSioWasWrite = true;
            }
        }
    }
}
