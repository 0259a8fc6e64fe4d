/*
 * Collects sprite descriptions as static read-only SpriteCreateInfo fields: single sprites, arrays
 * of variants, and entries with several animation paths. Two helpers join a folder with file
 * names. One returns a single info whose paths all share one size, and the others return one info
 * per name. Some entries come straight from a path string through SpriteCreateInfo's implicit
 * conversion, others from constructors that also take width and height. Static initializers run in
 * textual order, so the single rock, particle, ice and cloth entries are declared before the
 * arrays that list them.
 */
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements
{
    static class Sprites
    {
        /// <summary>
        /// Builds one info whose paths array holds every name under dir, all with the given width
        /// and height. PirateCannon gets three paths at 109 by 40 this way.
        /// </summary>
        static SpriteCreateInfo FromDirectory(int width, int height, string dir, params string[] names)
        {
            string[] paths = new string[names.Length];
            // A separator is added only when dir lacks a trailing backslash, so both "A\" and "A"
            // give "A\name". dir must be non-empty because its last character is read.
            for (int i = 0; i < names.Length; ++i)
                if (dir[dir.Length - 1] != '\\')
                    paths[i] = dir + "\\" + names[i];
                else
                    paths[i] = dir + names[i];

            return new SpriteCreateInfo(paths, width, height);
        }

        /// <summary>
        /// Returns one info per name, each with the same width and height. MetalDebris gets four 13
        /// by 17 pieces named 1 to 4 this way.
        /// </summary>
        static SpriteCreateInfo[] SeveralFromDirectory(string dir, int width, int height, params string[] names)
        {
            var result = new SpriteCreateInfo[names.Length];

            for (int i = 0; i < names.Length; ++i)
                if (dir[dir.Length - 1] != '\\')
                    result[i] = new SpriteCreateInfo(dir + "\\" + names[i], width, height);
                else
                    result[i] = new SpriteCreateInfo(dir + names[i], width, height);

            return result;
        }

        /// <summary>
        /// Same folder joining without a size: each joined path string becomes an info through the
        /// implicit string conversion.
        /// </summary>
        static SpriteCreateInfo[] SeveralFromDirectory(string dir, params string[] names)
        {
            var result = new SpriteCreateInfo[names.Length];

            for (int i = 0; i < names.Length; ++i)
                if (dir[dir.Length - 1] != '\\')
                    result[i] = dir + "\\" + names[i];
                else
                    result[i] = dir + names[i];

            return result;
        }

        /// <summary>
        /// Three fields share one declaration, and each is built from a bare path string.
        /// </summary>
        public static readonly SpriteCreateInfo PirateMissile = "Bullets\\sprMissile_42x22_strip12",
                                                PirateBullet = "Bullets\\sprBulletPirateMinion_10x5",
                                                SuperBullet = "Bullets\\backgroundHyperBeam_56x10";
        /// <summary>
        /// Yields Destructables\Debris\wood_11x14 and Destructables\Debris\wood_19x22, because the
        /// folder has no trailing backslash and one is inserted.
        /// </summary>
        public static readonly SpriteCreateInfo[] WoodDebris = SeveralFromDirectory(@"Destructables\Debris", "wood_11x14", "wood_19x22");
        /// <summary>
        /// A single info carrying three animation paths, unlike the arrays built by
        /// SeveralFromDirectory.
        /// </summary>
        public static readonly SpriteCreateInfo PirateCannon = FromDirectory(109, 40, @"Misc\PirateCannon\", "flashLoop_strip6", "shoot_strip4", "shootEnd_strip4");
        public static readonly SpriteCreateInfo BrownRubble = new SpriteCreateInfo(@"Effects\RockWallPiece\pebble_8x7_strip4", 8, 7);
        public static readonly SpriteCreateInfo GreyRubble = new SpriteCreateInfo(@"Effects\RockRubble\pebble_9x8_strip4", 9, 8);
        public static readonly SpriteCreateInfo[] MetalDebris = SeveralFromDirectory(@"Destructables\Debris\Metal", 13, 17, "1", "2", "3", "4");
        /// <summary>
        /// Two girder pieces, each with its own explicit size, so the shared-size helpers do not
        /// fit here.
        /// </summary>
        public static readonly SpriteCreateInfo[] GirderDebris = new SpriteCreateInfo[]{
            new SpriteCreateInfo(@"Destructables\Debris\PirateIron\28x20", 28, 20),
            new SpriteCreateInfo(@"Destructables\Debris\PirateIron\37x27", 37, 27)
        };

        // Rocks
        static readonly SpriteCreateInfo VellieGrayBoulder1 = new SpriteCreateInfo(@"Levels\Level1\RocksGryFlip01", 80, 91);
        /// <summary>
        /// The single boulder fields are private and reach callers only through the public arrays
        /// further down.
        /// </summary>
        static readonly SpriteCreateInfo VellieGrayBoulder2 = new SpriteCreateInfo(@"Levels\Level1\RocksGryFlip02", 96, 119);
        static readonly SpriteCreateInfo VellieGrayBoulder3 = new SpriteCreateInfo(@"Levels\Level1\RocksGryFlip03", 89, 81);

        static readonly SpriteCreateInfo StratoBoulder1 = new SpriteCreateInfo(@"Levels\Strato\rock_1", 114, 96);
        static readonly SpriteCreateInfo StratoBoulder2 = new SpriteCreateInfo(@"Levels\Strato\rock_2", 148, 142);
        static readonly SpriteCreateInfo StratoBoulder3 = new SpriteCreateInfo(@"Levels\Strato\rock_3", 154, 146);

        /// <summary>
        /// The background boulders use the Strato boulder sizes in reverse order, so wallpara2-1 is
        /// 154 by 146 like rock_3.
        /// </summary>
        static readonly SpriteCreateInfo BackgroundBoulder1 = new SpriteCreateInfo(@"Levels\Strato\wallpara2-1", 154, 146);
        static readonly SpriteCreateInfo BackgroundBoulder2 = new SpriteCreateInfo(@"Levels\Strato\wallpara2-2", 148, 142);
        static readonly SpriteCreateInfo BackgroundBoulder3 = new SpriteCreateInfo(@"Levels\Strato\wallpara2-3", 114, 96);

        static readonly SpriteCreateInfo FarBoulder1 = new SpriteCreateInfo(@"Levels\Strato\wallpara3-1", 115, 108);
        static readonly SpriteCreateInfo FarBoulder2 = new SpriteCreateInfo(@"Levels\Strato\wallpara3-2", 85, 72);
        static readonly SpriteCreateInfo FarBoulder3 = new SpriteCreateInfo(@"Levels\Strato\wallpara3-3", 110, 106);

        static readonly SpriteCreateInfo FarBoulderMini1 = new SpriteCreateInfo(@"Levels\Rocks\_FarBackMini\rock1", 41, 46);
        static readonly SpriteCreateInfo FarBoulderMini2 = new SpriteCreateInfo(@"Levels\Rocks\_FarBackMini\rock2", 48, 60);
        static readonly SpriteCreateInfo FarBoulderMini3 = new SpriteCreateInfo(@"Levels\Rocks\_FarBackMini\rock3", 45, 41);

        static readonly SpriteCreateInfo LargeBrownRocks1 = new SpriteCreateInfo(@"Levels\Rocks\_Brown\rocks02", 97, 119);
        static readonly SpriteCreateInfo LargeBrownRocks2 = new SpriteCreateInfo(@"Levels\Rocks\_Brown\rocks03", 81, 91);
        static readonly SpriteCreateInfo LargeBrownRocks3 = new SpriteCreateInfo(@"Levels\Rocks\_Brown\rocks05", 99, 88);

        /// <summary>
        /// This path is a bare name with no folder part.
        /// </summary>
        public static readonly SpriteCreateInfo BrownRock = new SpriteCreateInfo("Rock", 23, 21);

        public static readonly SpriteCreateInfo SpinningRock1 = new SpriteCreateInfo(@"Levels\Strato\fallingRock_54x41_strip12", 54, 41);
        public static readonly SpriteCreateInfo SpinningRock2 = new SpriteCreateInfo(@"Levels\Strato\fallingRockBig_46x41_strip4", 46, 41);
        public static readonly SpriteCreateInfo SpinningRock3 = new SpriteCreateInfo(@"Levels\Strato\fallingRockSmall_28x22_strip6", 28, 22);

        /// <summary>
        /// Array initializers read the fields' values when they run, so the spinning rocks above
        /// must be assigned first.
        /// </summary>
        public static readonly SpriteCreateInfo[] StratoSpinningRock = { SpinningRock1, SpinningRock2, SpinningRock3 };
        public static readonly SpriteCreateInfo[] VellieGrayBoulders = new SpriteCreateInfo[] { VellieGrayBoulder1, VellieGrayBoulder2, VellieGrayBoulder3 };
        public static readonly SpriteCreateInfo[] StratoBoulder = new SpriteCreateInfo[] { StratoBoulder1, StratoBoulder2, StratoBoulder3 };
        public static readonly SpriteCreateInfo[] BackgroundBoulders = new SpriteCreateInfo[] { BackgroundBoulder1, BackgroundBoulder2, BackgroundBoulder3 };
        public static readonly SpriteCreateInfo[] FarBoulders = new SpriteCreateInfo[] { FarBoulder1, FarBoulder2, FarBoulder3 };
        public static readonly SpriteCreateInfo[] FarMiniBoulders = new SpriteCreateInfo[] { FarBoulderMini1, FarBoulderMini2, FarBoulderMini3 };
        public static readonly SpriteCreateInfo[] LargeBrownRocks = new SpriteCreateInfo[] { LargeBrownRocks1, LargeBrownRocks2, LargeBrownRocks3 };

        // Gawk
        public static readonly SpriteCreateInfo Gawk = new SpriteCreateInfo(@"Enemies\Gawk\", 81, 70, new string[] { "spr_Gawk_81x70", "upsideDown_strip2", "spread_strip5", "fall_strip6", "sprGawkHurt_81x70", "gawkGreenTrapped_strip2", @"Mask\fly_strip6" });

        /// <summary>
        /// Built from a bare path string, so no width or height is passed here.
        /// </summary>
        public static readonly SpriteCreateInfo ChaseBomb = @"Enemies\ChaseBomb\spr_ChaseBomb_58x56";

        /// <summary>
        /// Four private 2 by 2 particles, exposed together only as WhiteParticles.
        /// </summary>
        static readonly SpriteCreateInfo Particle1 = new SpriteCreateInfo(@"Effects\sprParticle1_2x2_strip13", 2, 2);
        static readonly SpriteCreateInfo Particle2 = new SpriteCreateInfo(@"Effects\sprParticle2_2x2_strip33", 2, 2);
        static readonly SpriteCreateInfo Particle3 = new SpriteCreateInfo(@"Effects\sprParticle3_2x2_strip5", 2, 2);
        static readonly SpriteCreateInfo Particle4 = new SpriteCreateInfo(@"Effects\sprParticle4_2x2_strip10", 2, 2);

        public static readonly SpriteCreateInfo[] WhiteParticles = { Particle1, Particle2, Particle3, Particle4 };

        /// <summary>
        /// Eleven ice fragments built from bare path strings and exposed only through IceFrags,
        /// which is declared after all of them.
        /// </summary>
        static readonly SpriteCreateInfo IceFrag1 = @"Levels\Mesos\iceFrag1_37x45";
        static readonly SpriteCreateInfo IceFrag2 = @"Levels\Mesos\iceFrag2_30x26";
        static readonly SpriteCreateInfo IceFrag3 = @"Levels\Mesos\iceFrag3_44x17";
        static readonly SpriteCreateInfo IceFrag4 = @"Levels\Mesos\iceFrag4_21x24";
        static readonly SpriteCreateInfo IceFrag5 = @"Levels\Mesos\iceFrag5_23x15";
        static readonly SpriteCreateInfo IceFrag6 = @"Levels\Mesos\iceFrag6_21x18";
        static readonly SpriteCreateInfo IceFrag7 = @"Levels\Mesos\iceFrag7_23x15";
        static readonly SpriteCreateInfo IceFrag8 = @"Levels\Mesos\iceFrag8_20x13";
        static readonly SpriteCreateInfo IceFrag9 = @"Levels\Mesos\iceFrag9_15x17";
        static readonly SpriteCreateInfo IceFrag10 = @"Levels\Mesos\iceFrag10_15x11";
        static readonly SpriteCreateInfo IceFrag11 = @"Levels\Mesos\iceFrag11_9x8";

        /// <summary>
        /// Nine speedline variants from one folder, one info per name, with no size given.
        /// </summary>
        public static readonly SpriteCreateInfo[] Speedlines = SeveralFromDirectory(@"Effects\Speedlines",
            "speedline_305x5", "speedline_369x19", "speedline_409x18", "speedline_477x11", "speedline_531x22", "speedline_544x43",
            "speedline_568x7", "speedline_595x6", "speedline_621x53");

        /// <summary>
        /// Seven grey rock fragments from one folder, one info per name.
        /// </summary>
        public static readonly SpriteCreateInfo[] GuardianRubble = SeveralFromDirectory(@"Destructables\Debris\GreyRock", "frag_12x10", "frag_13x12", "frag_14x12", "frag_15x10", "frag_16x16", "frag_16x23", "frag_21x21");

        public static readonly SpriteCreateInfo[] IceFrags = { IceFrag1, IceFrag2, IceFrag3, IceFrag4, IceFrag5, IceFrag6, IceFrag7, IceFrag8, IceFrag9, IceFrag10, IceFrag11 };

        /// <summary>
        /// Cloth pieces from bare path strings, listed in the public Cloth array below.
        /// </summary>
        static readonly SpriteCreateInfo Cloth1 = @"Destructables\Debris\cloth_11x13";
        static readonly SpriteCreateInfo Cloth2 = @"Destructables\Debris\cloth_24x17";

        public static readonly SpriteCreateInfo[] Cloth = { Cloth1, Cloth2 };
    }
}
