/*
 * Stores Animation3D data as INI text and reads it back. SaveTo writes an animation category
 * holding the frame count, part count and looping flag. It then writes one category per frame,
 * named frame0, frame1 and so on, each with the tween name, the speed and a flat comma list of
 * coordinates. LoadAnimation reads the same keys, so a new field has to be added to both methods.
 */
using GamedevUtility;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Owlboy.GameMovements.Movements;

namespace Owlboy.GameMovements.EnemyMovements
{
    public static class AnimationIO
    {
        public static void SaveTo(this Animation3D anim, string fileName)
        {
            using (var fStream = new FileStream(fileName, FileMode.Create))
            {
                INIWriter.WriteCategory(fStream, "animation");
                INIWriter.WriteField(fStream, "numFrames", anim.Count);
                // NumParts comes from frame 0, so saving needs at least one frame. The loader
                // reads this many positions from every frame.
                INIWriter.WriteField(fStream, "numParts", anim.NumParts);
                INIWriter.WriteField(fStream, "looping", anim.Looping ? "1" : "0");

                for (var i = 0; i < anim.Count; i++)
                {
                    var frame = anim[i];
                    string frameString = "frame" + i;
                    INIWriter.WriteCategory(fStream, frameString);
                    INIWriter.WriteField(fStream, "tweenFunction", Tween.CheckCurrentTweenName(frame.TweenFunction).Value);
                    // Invariant culture keeps the decimal point a period, so numbers never contain
                    // the comma used as the separator below.
                    INIWriter.WriteField(fStream, "animSpeed", frame.Speed.ToString(CultureInfo.InvariantCulture));

                    var sb = new System.Text.StringBuilder();
                    // Each part appends x, y and z, each followed by a comma. Two parts (1,2,3)
                    // and (4,5,6) give "1,2,3,4,5,6," with a trailing comma.
                    for (var j = 0; j < frame.Count; j++)
                    {
                        var v = frame[j];
                        sb.Append(v.X.ToString(CultureInfo.InvariantCulture));
                        sb.Append(",");
                        sb.Append(v.Y.ToString(CultureInfo.InvariantCulture));
                        sb.Append(",");
                        sb.Append(v.Z.ToString(CultureInfo.InvariantCulture));
                        sb.Append(",");
                    }

                    INIWriter.WriteField(fStream, "positions", sb.ToString());
                }
            }
        }

        public static Animation3D LoadAnimation(string fileName)
        {
            INI ini;
            // The stream is closed as soon as the INI is parsed; all reads below work on the
            // parsed data.
            using (var fStream = new FileStream(fileName, FileMode.Open))
            {
                ini = new INI(fStream);
            }

            ini.ReadFromCategory("animation");
            int numFrames = ini.GetIntValue("numFrames");
            int numParts = ini.GetIntValue("numParts");
            bool looping = ini.GetIntValue("looping") == 1;

            var ret = new Animation3D
            {
                Looping = looping
            };

            for (var i = 0; i < numFrames; i++)
            {
                string frameString = "frame" + i;
                ini.ReadFromCategory(frameString);
                
                string tweenFunction = ini.GetValue("tweenFunction");
                var animSpeed = ini.GetDecimalValue("animSpeed");
                var positions = ini.GetValue("positions");
                // RemoveEmptyEntries drops the empty piece that follows the trailing comma written
                // by SaveTo.
                var split = positions.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                var list = new List<Microsoft.Xna.Framework.Vector3>();
                int index = 0;
                // Consumes exactly numParts triples. Any values past that are ignored, and too few
                // values make the split indexing throw.
                while (index < numParts*3)
                {
                    float x = Parse.AsFloat(split[index++]);
                    float y = Parse.AsFloat(split[index++]);
                    float z = Parse.AsFloat(split[index++]);
                    list.Add(new Microsoft.Xna.Framework.Vector3(x, y, z));
                }

                var frame = new Animation3D.AnimFrame(list)
                {
                    TweenFunction = Tween.FromName(tweenFunction),
                    Speed = animSpeed
                };
                ret.AddFrame(frame);
            }

            return ret;
        }
    }
}
