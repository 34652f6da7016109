/*
 * Parses an AI class definition from a stream into tuning values and a list of typed instincts,
 * which callers then query by type. The constructor walks the stream token by token. A few
 * keywords each set a scalar field from one number. Every other keyword reads the rest of its line
 * as numbers and passes that array to the matching nested Instinct subclass. Each subclass
 * constructor copies values out of the array by fixed position, and many divide millisecond values
 * by 1000 to get seconds. GetAll, GetSingle and Has look up the parsed instincts in the order they
 * appeared in the file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Valvilio
{
    public class AIClass
    {
        /// <summary>
        /// Only Talk divides by this. It is 1000 for every game type other than IJIF, so a Talk
        /// interval of 3000 becomes 3; for IJIF the value is kept as written.
        /// </summary>
        public static double TimeScaler => JK.GameType != GameType.IJIF ? 1000 : 1;
        /// <summary>
        /// Common base for every parsed instinct; it holds only the lowercase keyword that each
        /// subclass passes to this constructor.
        /// </summary>
        public abstract class Instinct
        {
            public readonly string Name;
            public Instinct(string _Name)
            {
                this.Name = _Name;
            }
        }

        /// <summary>
        /// Alignment and Rank stay 0 when the file does not set them, and the fields below keep
        /// their initializer values unless a keyword overrides them.
        /// </summary>
        public double Alignment;
        public double Rank;

        public double FieldOfView = 200;
        public double MaxStep = .5;
        public double SightDist = 5;
        public double HearDist = 2;
        public double Accuracy = .25;

        /// <summary>
        /// Filled in file order by the constructor. A keyword that appears twice adds two
        /// instances, and the lookup methods see the earlier one first.
        /// </summary>
        public List<Instinct> Instincts = new List<Instinct>();
        
        /// <summary>
        /// n is used only to name this class in parse-error log messages. Scalar keywords may
        /// repeat, and the last value read wins.
        /// </summary>
        public AIClass(string n, Stream s)
        {
            var reader = new Tokenizer(s);

            while (!reader.EndOfStream)
            {
                // read the first token, stop if at the end of the stream
                bool hasDoubles;
                // The tokenizer reports hasDoubles for this token, and that flag decides below
                // whether the line's remaining values are parsed into arguments.
                var token = reader.ReadToken(out hasDoubles);
                if (string.IsNullOrEmpty(token))
                    break;

                // Matching ignores case under the invariant culture, so "FOV" and "fov" both set
                // FieldOfView; each scalar keyword consumes exactly one number through ReadDouble.
                if (token.Equals("alignment", StringComparison.InvariantCultureIgnoreCase))
                {
                    this.Alignment = reader.ReadDouble();
                }
                else if (token.Equals("rank", StringComparison.InvariantCultureIgnoreCase))
                {
                    this.Rank = reader.ReadDouble();
                }
                else if (token.Equals("fov", StringComparison.InvariantCultureIgnoreCase))
                {
                    this.FieldOfView = reader.ReadDouble();
                }
                else if (token.Equals("maxstep", StringComparison.InvariantCultureIgnoreCase))
                {
                    this.MaxStep = reader.ReadDouble();
                }
                else if (token.Equals("sightdist", StringComparison.InvariantCultureIgnoreCase))
                {
                    this.SightDist = reader.ReadDouble();
                }
                else if (token.Equals("heardist", StringComparison.InvariantCultureIgnoreCase))
                {
                    this.HearDist = reader.ReadDouble();
                }
                else if (token.Equals("accuracy", StringComparison.InvariantCultureIgnoreCase))
                {
                    this.Accuracy = reader.ReadDouble();
                }
                else
                {
                    // Every keyword that is not a scalar lands here, including unrecognized ones,
                    // so its arguments are still consumed from the line before any warning is
                    // logged.
                    double[] args;
                    // When the tokenizer sets hasDoubles, the instinct gets an empty array and
                    // nothing more is read from the line; OpenDoors and ReturnHome are the only
                    // instincts that read nothing from args.
                    if (hasDoubles)
                    {
                        args = new double[0];
                    }
                    else
                    {
                        // The rest of the current line is split on spaces, tabs and commas with
                        // empty entries dropped, so "500, 0.8,,2" yields three values.
                        var strArgs = reader.ReadLine().Split(new char[] { ' ', '\t', ',' }, StringSplitOptions.RemoveEmptyEntries);
                        args = new double[strArgs.Length];
                        // Parsing uses the invariant culture, so the decimal point is always '.'.
                        // NumberStyles.Number allows signs but not exponents, so "1e3" fails, is
                        // stored as 0 and is logged with the class name.
                        for (var i = 0; i < strArgs.Length; i++)
                            if (!double.TryParse(strArgs[i], NumberStyles.Number, CultureInfo.InvariantCulture, out args[i]))
                            {
                                args[i] = 0;
                                Log.Error("AIClass " + n + " failed to parse value " + strArgs[i]);
                            }
                    }

                    // create an instinct object
                    Instinct inst = null;
                    // Each keyword maps to exactly one nested subclass. The chain is tried in
                    // order, and inst stays null when nothing matches.
                    if (token.Equals("blindfire", StringComparison.InvariantCultureIgnoreCase))
                    {
                        inst = new BlindFire(args);
                    }
                    else if (token.Equals("circlestrafe", StringComparison.InvariantCultureIgnoreCase))
                    {
                        inst = new CircleStrafe(args);
                    }
                    else if (token.Equals("dodge", StringComparison.InvariantCultureIgnoreCase))
                    {
                        inst = new Dodge(args);
                    }
                    else if (token.Equals("flee", StringComparison.InvariantCultureIgnoreCase))
                    {
                        inst = new Flee(args);
                    }
                    else if (token.Equals("follow", StringComparison.InvariantCultureIgnoreCase))
                    {
                        inst = new Follow(args);
                    }
                    else if (token.Equals("forcepowers", StringComparison.InvariantCultureIgnoreCase))
                    {
                        inst = new ForcePowers(args);
                    }
                    else if (token.Equals("hitandrun", StringComparison.InvariantCultureIgnoreCase))
                    {
                        inst = new HitAndRun(args);
                    }
                    else if (token.Equals("jump", StringComparison.InvariantCultureIgnoreCase))
                    {
                        inst = new Jump(args);
                    }
                    else if (token.Equals("listen", StringComparison.InvariantCultureIgnoreCase))
                    {
                        inst = new Listen(args);
                    }
                    else if (token.Equals("lobfire", StringComparison.InvariantCultureIgnoreCase))
                    {
                        inst = new LobFire(args);
                    }
                    else if (token.Equals("lookfortarget", StringComparison.InvariantCultureIgnoreCase))
                    {
                        inst = new LookForTarget(args);
                    }
                    else if (token.Equals("opendoors", StringComparison.InvariantCultureIgnoreCase))
                    {
                        inst = new OpenDoors(args);
                    }
                    else if (token.Equals("primaryfire", StringComparison.InvariantCultureIgnoreCase))
                    {
                        inst = new PrimaryFire(args);
                    }
                    else if (token.Equals("randomturn", StringComparison.InvariantCultureIgnoreCase))
                    {
                        inst = new RandomTurn(args);
                    }
                    else if (token.Equals("retreat", StringComparison.InvariantCultureIgnoreCase))
                    {
                        inst = new Retreat(args);
                    }
                    else if (token.Equals("returnhome", StringComparison.InvariantCultureIgnoreCase))
                    {
                        inst = new ReturnHome(args);
                    }
                    else if (token.Equals("roam", StringComparison.InvariantCultureIgnoreCase))
                    {
                        inst = new Roam(args);
                    }
                    else if (token.Equals("saberfighting", StringComparison.InvariantCultureIgnoreCase))
                    {
                        inst = new SaberFighting(args);
                    }
                    else if (token.Equals("sensedanger", StringComparison.InvariantCultureIgnoreCase))
                    {
                        inst = new SenseDanger(args);
                    }
                    else if (token.Equals("specialattack", StringComparison.InvariantCultureIgnoreCase))
                    {
                        inst = new SpecialAttack(args);
                    }
                    else if (token.Equals("talk", StringComparison.InvariantCultureIgnoreCase))
                    {
                        inst = new Talk(args);
                    }
                    else if (token.Equals("turretfire", StringComparison.InvariantCultureIgnoreCase))
                    {
                        inst = new TurretFire(args);
                    }
                    else if (token.Equals("withdraw", StringComparison.InvariantCultureIgnoreCase))
                    {
                        inst = new Withdraw(args);
                    }
                    else if (token.Equals("leap", StringComparison.InvariantCultureIgnoreCase))
                    {
                        inst = new Leap(args);
                    }
                    else if (token.Equals("lookforopposingtarget", StringComparison.InvariantCultureIgnoreCase))
                    {
                        inst = new LookForOpposingTarget(args);
                    }

                    // An unrecognized keyword is skipped with a warning rather than failing the
                    // whole class, so later lines still load.
                    if (inst != null)
                        this.Instincts.Add(inst);
                    else
                        Log.Warning("Unrecognized AI instinct " + token);
                }
                
            }
        }

        /// <summary>
        /// Uses an is test, so instances of subclasses of T are returned too. The result keeps the
        /// order of Instincts and is an empty array, not null, when nothing matches.
        /// </summary>
        public T[] GetAll<T>() where T : AIClass.Instinct
        {
            List<T> ret = new List<T>();
            foreach (var inst in Instincts)
            {
                if (inst is T)
                    ret.Add(inst as T);
            }
            return ret.ToArray();
        }

        /// <summary>
        /// Returns the first match in file order, or null when there is none, since T is
        /// constrained to a reference type.
        /// </summary>
        public T GetSingle<T>() where T : AIClass.Instinct
        {
            var all = GetAll<T>();
            if (all.Length > 0)
                return all[0];
            return default;
        }

        /// <summary>
        /// True when at least one instinct of type T or a subclass was parsed. It builds the full
        /// match array through GetSingle, so its cost grows with the instinct count.
        /// </summary>
        public bool Has<T>() where T : AIClass.Instinct
        {
            return GetSingle<T>() != null;
        }

        /// <summary>
        /// Expects at least six values. Only the first is a millisecond time, so 1500 becomes a
        /// TimeBetweenShots of 1.5, and the other five are stored as written.
        /// </summary>
        public class BlindFire : Instinct
        {
            public double TimeBetweenShots;// #0
            public double FireProbability; // #1
            public double SecondaryChance;
            public double MinFireDot;
            public double MinDistance;
            public double Error;

            public BlindFire(double[] args) : base("blindfire")
            {
                TimeBetweenShots = args[0] / 1000;
                FireProbability = args[1];
                SecondaryChance = args[2];
                MinFireDot = args[3];
                MinDistance = args[4];
                Error = args[5];
            }
        }

        public class CircleStrafe : Instinct
        {
            public double Interval;// #0
            public double YawChange; // #1
            public double MaxDistance;
            public double UpdateInterval;
            public bool Random;

            /// <summary>
            /// Expects at least five values; the first and fourth are millisecond times divided by
            /// 1000.
            /// </summary>
            public CircleStrafe(double[] args) : base("circlestrafe")
            {
                Interval = args[0] / 1000;
                YawChange = args[1];
                MaxDistance = args[2];
                UpdateInterval = args[3] / 1000;
                // Any nonzero value turns Random on, including negative or fractional ones such as
                // 0.5.
                Random = args[4] != 0;
            }
        }

        public class Dodge : Instinct
        {
            public double Distance;
            public double ScaleFactor;

            /// <summary>
            /// Expects at least two values, both stored unchanged.
            /// </summary>
            public Dodge(double[] args) : base("dodge")
            {
                Distance = args[0];
                ScaleFactor = args[1];
            }
        }

        public class Flee : Instinct
        {
            public double DangerRadius;
            public double NewDirectionInterval;
            public double? FleeTime;

            /// <summary>
            /// Needs two values and accepts a third. NewDirectionInterval is converted from
            /// milliseconds, while FleeTime is stored as written when present and otherwise stays
            /// null.
            /// </summary>
            public Flee(double[] args) : base("flee")
            {
                DangerRadius = args[0];
                NewDirectionInterval = args[1] / 1000;
                if (args.Length >= 3)
                    FleeTime = args[2];
            }
        }

        public class Follow : Instinct
        {
            public double MinDistance;// #0
            public double MaxDistance; // #1
            public double? MaxMeleeDistance;
            public bool? DisableLOSCheck;

            /// <summary>
            /// Needs two values. A third sets MaxMeleeDistance and a fourth sets DisableLOSCheck;
            /// each stays null when its value is missing, which keeps an absent value distinct from
            /// zero.
            /// </summary>
            public Follow(double[] args) : base("follow")
            {
                MinDistance = args[0];
                MaxDistance = args[1];
                if (args.Length >= 3)
                    MaxMeleeDistance = args[2];
                if (args.Length >= 4)
                    DisableLOSCheck = args[3] != 0;
            }
        }

        public class ForcePowers : Instinct
        {
            /// <summary>
            /// One of three powers whose values are interleaved across one shared argument array
            /// rather than stored in consecutive blocks.
            /// </summary>
            public class Power
            {
                public double MinDist;
                public double MaxDist;
                public double Chance; 
                public double RechargeTime;

                /// <summary>
                /// Reads power i from a fixed layout: distance pairs at positions 1-6, chances at
                /// 7-9 and recharge times in milliseconds at 10-12. For i = 1 that is MinDist
                /// args[3], MaxDist args[4], Chance args[8] and RechargeTime args[11] / 1000.
                /// </summary>
                public Power(double[] args, int i)
                {
                    MinDist = args[1 + i * 2];
                    MaxDist = args[2 + i * 2];
                    Chance = args[7 + i];
                    RechargeTime = args[10 + i] / 1000;
                }
            }

            public double Interval;// #0
            public Power[] Powers = new Power[3];

            /// <summary>
            /// Needs at least thirteen values: the check interval in milliseconds, followed by the
            /// layout that Power reads for three powers.
            /// </summary>
            public ForcePowers(double[] args) : base("forcepowers")
            {
                Interval = args[0] / 1000;
                Powers[0] = new Power(args, 0);
                Powers[1] = new Power(args, 1);
                Powers[2] = new Power(args, 2);
            }
        }

        public class HitAndRun : Instinct
        {
            public double TimeAfterAttackUntilFlee; // #0
            public double TimeUntilReengaging; // #1

            /// <summary>
            /// Expects two millisecond times, so 2000 and 500 become 2 and 0.5 seconds.
            /// </summary>
            public HitAndRun(double[] args) : base("hitandrun")
            {
                TimeAfterAttackUntilFlee = args[0] / 1000;
                TimeUntilReengaging = args[1] / 1000;
            }
        }

        public class Jump : Instinct
        {
            public double CheckInterval;// #0
            public double MaxHeight; // #1
            public double MaxDistance; // #2

            /// <summary>
            /// Expects three values; only the check interval is converted from milliseconds.
            /// </summary>
            public Jump(double[] args) : base("jump")
            {
                CheckInterval = args[0] / 1000;
                MaxHeight = args[1];
                MaxDistance = args[2];
            }
        }

        public class Listen : Instinct
        {
            public double InvestigateChance;// #0
            public double DistToMoveFromDanger; // #1

            /// <summary>
            /// Expects two values, both stored unchanged.
            /// </summary>
            public Listen(double[] args) : base("listen")
            {
                InvestigateChance = args[0];
                DistToMoveFromDanger = args[1];
            }
        }

        public class LobFire : Instinct
        {
            public double CheckInterval; // #0
            public double MinDot;
            public double MinDistance;
            public double MaxDistance;
            public double Error;
            public double SecondaryChance;

            /// <summary>
            /// Expects six values; only the first is a millisecond time.
            /// </summary>
            public LobFire(double[] args) : base("lobfire")
            {
                CheckInterval = args[0] / 1000;
                MinDot = args[1];
                MinDistance = args[2];
                MaxDistance = args[3];
                Error = args[4];
                SecondaryChance = args[5];
            }
        }

        public class LookForTarget : Instinct
        {
            public double CheckInterval; // #0
            public double BackToSleepInterval; // #1

            /// <summary>
            /// Both values are millisecond times converted to seconds.
            /// </summary>
            public LookForTarget(double[] args) : base("lookfortarget")
            {
                CheckInterval = args[0] / 1000;
                BackToSleepInterval = args[1] / 1000;
            }
        }

        public class OpenDoors : Instinct
        {
            /// <summary>
            /// Reads no values from args, so it accepts an empty array or one of any length.
            /// </summary>
            public OpenDoors(double[] args) : base("opendoors")
            {

            }
        }

        public class PrimaryFire : Instinct
        {
            public double TimeBetweenShots; // #0
            public double MinFireDot; // #1
            public double MaxDistance; // #2
            public double Error; // #3
            public double MinDistance;
            public double ReadyTime;
            public double Lead;
            public double SecondaryChance;
            public double BurstCount;
            public double BurstInterval;

            /// <summary>
            /// Expects ten values. Positions 0, 5 and 9 are millisecond times divided by 1000, and
            /// BurstCount is kept as a double.
            /// </summary>
            public PrimaryFire(double[] args) : base("primaryfire")
            {
                TimeBetweenShots = args[0] / 1000;
                MinFireDot = args[1];
                MaxDistance = args[2];
                Error = args[3];
                MinDistance = args[4];
                ReadyTime = args[5] / 1000;
                Lead = args[6];
                SecondaryChance = args[7];
                BurstCount = args[8];
                BurstInterval = args[9] / 1000;
            }
        }

        public class RandomTurn : Instinct
        {
            public double CheckInterval; // #0
            public double MinDistance; // #1

            /// <summary>
            /// Expects two values; the first is in milliseconds.
            /// </summary>
            public RandomTurn(double[] args) : base("randomturn")
            {
                CheckInterval = args[0] / 1000;
                MinDistance = args[1];
            }
        }

        public class Retreat : Instinct
        {
            public double HealthPercent; // #0
            public double MoralePercent;
            public double MoraleCheckInterval;
            public double MaxRetreats;

            /// <summary>
            /// Expects four values. Only MoraleCheckInterval, the third, is converted from
            /// milliseconds, and MaxRetreats stays a double.
            /// </summary>
            public Retreat(double[] args) : base("retreat")
            {
                HealthPercent = args[0];
                MoralePercent = args[1];
                MoraleCheckInterval = args[2] / 1000;
                MaxRetreats = args[3];
            }

        }

        public class ReturnHome : Instinct
        {
            /// <summary>
            /// Like OpenDoors, it reads nothing from its arguments.
            /// </summary>
            public ReturnHome(double[] args) : base("returnhome")
            {
            }
        }

        public class Roam : Instinct
        {
            public double Interval; // #0
            public double Radius; // #1

            /// <summary>
            /// Expects two values; the interval is converted from milliseconds and the radius is
            /// not.
            /// </summary>
            public Roam(double[] args) : base("roam")
            {
                Interval = args[0] / 1000;
                Radius = args[1];
            }
        }

        public class SaberFighting : Instinct
        {
            /// <summary>
            /// One attack, read as a consecutive triple of range, damage and duration after the
            /// leading frequency value.
            /// </summary>
            public class Attack
            {
                public double Range;
                public double Damage;
                public double Duration;

                /// <summary>
                /// Attack i starts at position 1 + 3i, so attack 0 reads args[1..3] and attack 2
                /// reads args[7..9]. Duration is stored as written.
                /// </summary>
                public Attack(double[] args, int i)
                {
                    Range = args[1 + i * 3];
                    Damage = args[2 + i * 3];
                    Duration = args[3 + i * 3];
                }
            }

            public double Frequency;
            public Attack[] Attacks;

            /// <summary>
            /// Frequency is stored unchanged, not converted from milliseconds.
            /// </summary>
            public SaberFighting(double[] args) : base("saberfighting")
            {
                Frequency = args[0];
                // Integer division drops a trailing partial triple. Eight values give (8 - 1) / 3
                // = 2 attacks and args[7] is ignored, while a single value gives no attacks.
                Attacks = new Attack[(args.Length - 1) / 3];
                for (var a = 0; a < Attacks.Length; a++)
                    Attacks[a] = new Attack(args, a);
            }
        }
        
        public class SenseDanger : Instinct
        {
            public double Sensibility;
            public bool FleeAtFirstSight;

            /// <summary>
            /// Expects two values; any nonzero second value sets FleeAtFirstSight.
            /// </summary>
            public SenseDanger(double[] args) : base("sensedanger")
            {
                Sensibility = args[0];
                FleeAtFirstSight = args[1] != 0;
            }
        }

        public class SpecialAttack : Instinct
        {
            public double Unknown0_Interval;
            public double Unknown1;
            public double Unknown2;
            public double Unknown3;
            public double Unknown4_Interval;
            public double Unknown5;
            public double Unknown6;
            public double Unknown7;
            public double Unknown8_Interval;

            /// <summary>
            /// Expects nine values; positions 0, 4 and 8 are divided by 1000 and the rest are
            /// stored as written.
            /// </summary>
            public SpecialAttack(double[] args) : base("specialattack")
            {
                Unknown0_Interval = args[0] / 1000;
                Unknown1 = args[1];
                Unknown2 = args[2];
                Unknown3 = args[3];
                Unknown4_Interval = args[4] / 1000;
                Unknown5 = args[5];
                Unknown6 = args[6];
                Unknown7 = args[7];
                Unknown8_Interval = args[8] / 1000;
            }
        }

        public class Talk : Instinct
        {
            public double Interval;
            public double Chance;

            /// <summary>
            /// Unlike the other instincts, this divides the interval by TimeScaler, so its unit
            /// depends on the game-type check there at the moment the class is parsed.
            /// </summary>
            public Talk(double[] args) : base("talk")
            {
                Interval = args[0] / TimeScaler;
                Chance = args[1];
            }
        }

        public class TurretFire : Instinct
        {
            public double FireRate;
            public double TurnRate;
            public double YawRange;
            public double PitchRange;
            public double MaxDistance;
            public double BerserkHealthPercent;
            public double BerserkFireRate;
            public double BerserkTimeTillExplode;
            public double PercentLead;

            /// <summary>
            /// Expects nine values. FireRate, BerserkFireRate and BerserkTimeTillExplode are
            /// milliseconds divided by 1000, and the rest are kept as written.
            /// </summary>
            public TurretFire(double[] args) : base("turretfire")
            {
                FireRate = args[0] / 1000;
                TurnRate = args[1];
                YawRange = args[2];
                PitchRange = args[3];
                MaxDistance = args[4];
                BerserkHealthPercent = args[5];
                BerserkFireRate = args[6] / 1000;
                BerserkTimeTillExplode = args[7] / 1000;
                PercentLead = args[8];
            }
        }

        public class Withdraw : Instinct
        {
            public double CheckDirectionInterval;
            public double Distance;

            /// <summary>
            /// Expects two values; the first is in milliseconds.
            /// </summary>
            public Withdraw(double[] args) : base("withdraw")
            {
                CheckDirectionInterval = args[0] / 1000;
                Distance = args[1];
            }
        }

        public class Leap : Instinct
        {
            public double Interval;// #0
            public double MinDot;// #1
            public double MaxDistance; // #2
            public double MinDistance; // #3
            public double WakeUpTime; // #4
            public double Speed; // #5

            /// <summary>
            /// Expects six values. Interval and WakeUpTime are converted from milliseconds, so 250
            /// becomes 0.25.
            /// </summary>
            public Leap(double[] args) : base("leap")
            {
                Interval = args[0] / 1000;
                MinDot = args[1];
                MaxDistance = args[2];
                MinDistance = args[3];
                WakeUpTime = args[4] / 1000;
                Speed = args[5];
            }
        }

        public class LookForOpposingTarget : Instinct
        {
            public double Interval; // #0
            public double SleepTime; // #1

            /// <summary>
            /// Expects two values, both millisecond times converted to seconds.
            /// </summary>
            public LookForOpposingTarget(double[] args) : base("lookforopposingtarget")
            {
                Interval = args[0]/ 1000;
                SleepTime = args[1] / 1000;
            }
        }
    }
}
