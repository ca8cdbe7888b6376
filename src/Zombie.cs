using MelonLoader;
using S1API.Entities;
using UnityEngine;

namespace PrineTia
{
    // A mod NPC is built into the game when it loads, so the spawned zombies are a fixed pool of
    // prototypes, one per number. Each wears a different coat: the same outfit twenty-four times
    // reads as a squad, not a horde.
    //
    // Every zombie gets its own outfit through WithFaceLayer, WithBodyLayer and WithAccessoryLayer.
    public abstract class Zombie : NPC
    {
        /// <summary>
        /// The id is this prefix plus the number, such as prinetia_zombie_7. Changing the prefix
        /// changes every zombie's identity.
        /// </summary>
        internal const string IdPrefix = "prinetia_zombie_";

        // Number 25 is Patient Zero, the Blood Moon boss.
        internal const int PatientZeroNumber = 25;

        // The type of each normal number, cycling so every type spreads through the pool.
        // Patient Zero is only ever number 25.
        private static readonly ZombieKind[] Mix =
        {
            ZombieKind.Shambler, ZombieKind.Nightwalker, ZombieKind.Shambler,
            ZombieKind.Hunter, ZombieKind.Shambler, ZombieKind.Brute,
        };

        protected abstract int Number { get; }

        /// <summary>
        /// Number must be at least 1; zero or below would index out of range. Stats throws if
        /// Settings.Load has not filled Kinds.
        /// </summary>
        internal ZombieKind Kind => Number == PatientZeroNumber ? ZombieKind.PatientZero : Mix[(Number - 1) % Mix.Length];
        internal Settings.KindStats Stats => Settings.Kinds[Kind];

        public override bool IsPhysical => true;

        // Pallor, from pale green to grey-brown.
        private static readonly Color[] Skins =
        {
            new Color(0.50f, 0.56f, 0.46f), new Color(0.44f, 0.47f, 0.43f),
            new Color(0.58f, 0.58f, 0.52f), new Color(0.40f, 0.45f, 0.40f),
            new Color(0.52f, 0.54f, 0.38f),
        };

        // Filthy tops: dried blood, dust, mildew.
        private static readonly Color[] Tops =
        {
            new Color(0.28f, 0.10f, 0.08f), new Color(0.30f, 0.28f, 0.24f),
            new Color(0.14f, 0.17f, 0.20f), new Color(0.26f, 0.22f, 0.15f),
            new Color(0.20f, 0.22f, 0.18f),
        };

        // All plain paths, no variant suffix.
        private static readonly string[] TopLayers =
        {
            "Avatar/Layers/Top/Buttonup", "Avatar/Layers/Top/FlannelButtonup",
            "Avatar/Layers/Top/Tucked T", "Avatar/Layers/Top/RolledButtonup",
            "Avatar/Layers/Top/Overalls",
        };

        private static readonly Color[] Bottoms =
        {
            new Color(0.16f, 0.16f, 0.17f), new Color(0.22f, 0.19f, 0.14f),
            new Color(0.12f, 0.14f, 0.18f),
        };

        // Greying and sparse hair, worn by most and missing on a few.
        private static readonly string[] Hair =
        {
            "Avatar/Hair/Balding/Balding", "Avatar/Hair/Receding/Receding",
            "Avatar/Hair/MessyBob/MessyBob", "Avatar/Hair/LongCurly/LongCurly",
            "Avatar/Hair/BuzzCut/BuzzCut", "",
        };

        // Open-mouthed faces, painted black.
        private static readonly string[] Mouths =
        {
            "Avatar/Layers/Face/Face_Agape", "Avatar/Layers/Face/Face_Agitated",
            "Avatar/Layers/Face/Face_Agape", "Avatar/Layers/Face/Face_Scared",
        };

        // Wounds and scars. One is empty, so some go without.
        private static readonly string[] Wounds =
        {
            "Avatar/Layers/Tattoos/Face/Face_Teardrop", "Avatar/Layers/Tattoos/Face/Face_ForeheadCross",
            "Avatar/Layers/Tattoos/Face/Face_Tribal", "",
        };

        // Makeup: Bruise for eyelids and tired eyes, Blood for eye shadow and wounds.
        private static readonly Color Blood = new Color(0.45f, 0.02f, 0.02f);
        private static readonly Color Bruise = new Color(0.22f, 0.14f, 0.2f);

        // Greying where they still have hair.
        private static readonly Color DeadHair = new Color(0.32f, 0.31f, 0.28f);

        // Eyeball tints: pale or bloodshot.
        private static readonly Color Milky = new Color(0.92f, 0.9f, 0.72f);
        private static readonly Color Bloodshot = new Color(0.95f, 0.5f, 0.45f);

        // Drab yellow for the hazmat suit.
        private static readonly Color Hazmat = new Color(0.62f, 0.58f, 0.2f);

        // Patient Zero: sickly grey-green skin and red eyes.
        private static readonly Color PatientZeroSkin = new Color(0.30f, 0.34f, 0.30f);
        private static readonly Color Glowing = new Color(1f, 0.05f, 0.05f);

        protected override void ConfigurePrefab(NPCPrefabBuilder builder)
        {
            bool patientZero = Kind == ZombieKind.PatientZero;
            builder
                .WithIdentity(
                    $"{IdPrefix}{Number}",
                    patientZero ? "Patient" : "Zombie",
                    patientZero ? "Zero" : $"#{Number}")
                .WithSpawnPosition(Horde.Crypt)
                .WithAppearanceDefaults(avatar =>
                {
                    // Gender varies by number.
                    avatar.Gender = Number % 3 == 0 ? 1f : 0f;

                    // Patient Zero tallest, then Brutes and Nightwalkers; Nightwalkers thin,
                    // Brutes and Patient Zero heavy.
                    avatar.Height = patientZero ? 1.25f
                        : Kind == ZombieKind.Brute ? 1.10f
                        : Kind == ZombieKind.Nightwalker ? 1.02f
                        : 0.94f + (Number % 4) * 0.03f;
                    avatar.Weight = Kind == ZombieKind.Nightwalker ? 0.05f
                        : Kind == ZombieKind.Brute || Kind == ZombieKind.PatientZero ? 1f
                        : 0.25f + (Number % 5) * 0.12f;

                    // Indexing by Number modulo the array length keeps every pick in range and
                    // staggers the features across the pool.
                    avatar.SkinColor = patientZero ? PatientZeroSkin : Skins[Number % Skins.Length];

                    // Bruised eyelids over milky or bloodshot eyes; Patient Zero's glow red.
                    avatar.LeftEyeLidColor = Bruise;
                    avatar.RightEyeLidColor = Bruise;
                    avatar.EyeBallTint = patientZero ? Glowing : (Number % 2 == 0 ? Bloodshot : Milky);
                    avatar.PupilDilation = patientZero ? 0f : 0.05f;
                    avatar.LeftEye = (0.95f, 0.8f);
                    // Uneven eyes, varied by number.
                    avatar.RightEye = Number % 3 == 0 ? (0.35f, 0.6f) : (0.9f, 0.75f);
                    avatar.EyebrowThickness = 0.6f;

                    // Face: hair, an open mouth, bruised and bloody eyes, wrinkles and a wound.
                    avatar.HairPath = Hair[Number % Hair.Length];
                    avatar.HairColor = DeadHair;
                    avatar.WithFaceLayer(Mouths[Number % Mouths.Length], Color.black);
                    avatar.WithFaceLayer("Avatar/Layers/Face/TiredEyes", Bruise);
                    avatar.WithFaceLayer("Avatar/Layers/Face/EyeShadow", Blood);
                    avatar.WithFaceLayer("Avatar/Layers/Face/OldPersonWrinkles", Bruise);
                    string wound = Wounds[Number % Wounds.Length];
                    // The empty entry is skipped rather than passed as a layer path.
                    if (wound.Length > 0)
                    {
                        avatar.WithFaceLayer(wound, Blood);
                    }

                    // Clothes last.
                    if (Number % 8 == 0 && !patientZero)
                    {
                        // Every eighth one wears a hazmat suit and respirator, in drab yellow.
                        avatar.WithBodyLayer("Avatar/Layers/Top/HazmatSuit", Hazmat);
                        avatar.WithAccessoryLayer("Avatar/Accessories/Waist/HazmatSuit/HazmatSuit", Hazmat);
                        avatar.WithAccessoryLayer("Avatar/Accessories/Head/Respirator/Respirator", Color.black);
                    }
                    else
                    {
                        // Top style and colour both use % 5, so each style always comes in the
                        // same colour.
                        avatar.WithBodyLayer(TopLayers[Number % TopLayers.Length], Tops[Number % Tops.Length]);
                        avatar.WithBodyLayer("Avatar/Layers/Bottom/CargoPants", Bottoms[Number % Bottoms.Length]);
                    }
                });

            // The avatar is built in OnCreated.
        }

        protected override void OnCreated()
        {
            // Base runs first. Appearance.Build then applies the defaults set above, and Toughen
            // comes last.
            base.OnCreated();
            Appearance.Build();
            Toughen();
        }

        // Gives the zombie its kind's health, in full.
        internal void Toughen()
        {
            MaxHealth = Stats.Health;
            Heal(Stats.Health);
        }
    }

    // One type per number, since an NPC's outfit is fixed when the game loads, not per spawn.
    public sealed class ZombieOne : Zombie { protected override int Number => 1; }
    public sealed class ZombieTwo : Zombie { protected override int Number => 2; }
    public sealed class ZombieThree : Zombie { protected override int Number => 3; }
    public sealed class ZombieFour : Zombie { protected override int Number => 4; }
    public sealed class ZombieFive : Zombie { protected override int Number => 5; }
    public sealed class ZombieSix : Zombie { protected override int Number => 6; }
    public sealed class ZombieSeven : Zombie { protected override int Number => 7; }
    public sealed class ZombieEight : Zombie { protected override int Number => 8; }
    public sealed class ZombieNine : Zombie { protected override int Number => 9; }
    public sealed class ZombieTen : Zombie { protected override int Number => 10; }
    public sealed class ZombieEleven : Zombie { protected override int Number => 11; }
    public sealed class ZombieTwelve : Zombie { protected override int Number => 12; }
    public sealed class ZombieThirteen : Zombie { protected override int Number => 13; }
    public sealed class ZombieFourteen : Zombie { protected override int Number => 14; }
    public sealed class ZombieFifteen : Zombie { protected override int Number => 15; }
    public sealed class ZombieSixteen : Zombie { protected override int Number => 16; }
    public sealed class ZombieSeventeen : Zombie { protected override int Number => 17; }
    public sealed class ZombieEighteen : Zombie { protected override int Number => 18; }
    public sealed class ZombieNineteen : Zombie { protected override int Number => 19; }
    public sealed class ZombieTwenty : Zombie { protected override int Number => 20; }
    public sealed class ZombieTwentyOne : Zombie { protected override int Number => 21; }
    public sealed class ZombieTwentyTwo : Zombie { protected override int Number => 22; }
    public sealed class ZombieTwentyThree : Zombie { protected override int Number => 23; }
    public sealed class ZombieTwentyFour : Zombie { protected override int Number => 24; }

    // Number 25 is Patient Zero, the Blood Moon boss.
    public sealed class PatientZero : Zombie { protected override int Number => PatientZeroNumber; }
}
