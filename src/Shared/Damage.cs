/*
 * Holds a damage amount with optional aspects and turns it into the damage a defender receives.
 * ToString and Parse use space-separated text: the amount first, then one token per aspect.
 * Calculate applies shield absorption, then armor reduced by the ignore-armor factor, then
 * percentage bonuses from aspects matching the vulnerabilities, then a floor of 1, then the crit
 * and receiving factors, and adds true damage last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Seltalia.Shared
{
    [Serializable]
    public struct Damage : IEquatable<Damage>
    {
        [Persist]
        public float Amount;
        [Persist]
        public DamageAspect[] Aspects;

        public override string ToString()
        {
            StringBuilder s = new StringBuilder();
            s.Append(Amount);
            string a = GetAspectString();
            // Without aspects only the amount is written, so the text has no trailing space.
            if (a != string.Empty)
                s.Append(' ').Append(a);
            return s.ToString();
        }

        public string GetAspectString()
        {
            if (Aspects == null || Aspects.Length == 0)
                return string.Empty;
            StringBuilder s = new StringBuilder();
            for (int i = 0; i < Aspects.Length; i++)
            {
                if (i > 0)
                    s.Append(' ');
                s.Append(Aspects[i].ToString());
            }
            return s.ToString();
        }

        /// <summary>
        /// Reads the first token as the amount, giving default(Damage) if it is not a float, and
        /// passes each later token to DamageAspect.Parse.
        /// </summary>
        public static Damage Parse(string s)
        {
            string[] elems = s.Split(' ');
            if (elems.Length == 0)
                return default(Damage);
            
            Damage res = new Damage();
            if (!float.TryParse(elems[0], out res.Amount))
                return default(Damage);
            if (elems.Length == 1)
                return res;
            res.Aspects = new DamageAspect[elems.Length - 1];
            for (int i = 0; i < res.Aspects.Length; i++)
                res.Aspects[i] = DamageAspect.Parse(elems[i + 1]);
            return res;
        }

        /// <summary>
        /// Sums DamageBonus over its own and the additional aspects whose flags overlap the mask;
        /// returns 0 when this damage has no aspects, even if additionalAspects has some.
        /// </summary>
        private float GetDamageBonus(Aspect aspects, IEnumerable<DamageAspect> additionalAspects)
        {
            if (aspects == Aspect.None || Aspects == null)
                return 0;
            
            float v = 0;

            IEnumerable<DamageAspect> source = Aspects;
            if (additionalAspects != null)
                source = source.Concat(additionalAspects);
            foreach (DamageAspect a in source)
            {
                // This aspect's DamageBonus is the armor-ignore percentage read by
                // IgnoreArmorFactor, not a damage bonus.
                if(a.Aspect == Aspect.IgnoreArmorPercent)
                    continue;
                if ((aspects & a.Aspect) != 0)
                    v += a.DamageBonus;
            }
            
            return v;
        }

        /// <summary>
        /// Example: Amount 50, shield 20, armor 10 with 40% ignored, bonus 25, crit 2, factor 1 and
        /// true damage 5 give 30 after the shield (shield left 0), 24 after armor, 30 after the
        /// bonus, 60 after crit and 65 in total.
        /// </summary>
        public float Calculate(Aspect vulnerabilities, float critModifier, float defenderArmor, float trueDamage, float damageReceivingBonusFactor, Damage bonusDamage, ref float shield, out bool hasBonusDamage)
        {
            float res = Amount;

            if (shield > 0)
            {
                float damageDonedByShield = Math.Min(shield, res);
                res -= damageDonedByShield;
                shield -= damageDonedByShield;
            }

            float previousDamage = res;

            res = Math.Max(0, res - Math.Max(0, defenderArmor) * IgnoreArmorFactor);

            float damageBonus = GetDamageBonus(vulnerabilities, bonusDamage.Aspects);
            if(damageBonus != 0)
                res *= damageBonus / 100f + 1;

            hasBonusDamage = damageBonus > 0;

            // A hit is raised to 1 unless less than 1 got past the shield, in which case that
            // smaller amount is kept, e.g. 0 when the shield took everything.
            if (res < 1) // prevent 0 damage
                res = Math.Min(previousDamage, 1);

            res *= critModifier;
            res *= damageReceivingBonusFactor;

            res += trueDamage;

            return res;
        }

        public bool HasAspect(Aspect a)
        {
            return Aspects != null && Aspects.Any(s => s.Aspect == a);
        }

        /// <summary>
        /// Only the first IgnoreArmorPercent aspect counts; a DamageBonus of 40 gives 0.6, so 60%
        /// of the armor still applies.
        /// </summary>
        public float IgnoreArmorFactor
        {
            get
            {
                if (Aspects == null)
                    return 1;

                for (int i = 0; i < Aspects.Length; i++)
                {
                    if (Aspects[i].Aspect == Aspect.IgnoreArmorPercent)
                        return 1 - MathEx.Clamp(Aspects[i].DamageBonus, 0f, 100f) / 100;
                }
                return 1;
            }
        }

        #region IEquatable<Damage> Members
        public bool Equals(Damage other)
        {
            return other.Amount == Amount && Aspects.ArrayEquals(other.Aspects);
        }

        public override bool Equals(object obj)
        {
            return obj is Damage && Equals((Damage)obj);
        }

        public override int GetHashCode()
        {
            return Amount.GetHashCode() ^ Aspects.ArrayHashCode();
        }
        #endregion

        /// <summary>
        /// The result shares d's Aspects array, so changing an element affects both.
        /// </summary>
        public static Damage operator*(Damage d, float factor)
        {
            return new Damage{ Amount = d.Amount * factor, Aspects = d.Aspects};
        }

        public static Damage operator*(float factor, Damage d)
        {
            return d * factor;
        }
    } 
}
