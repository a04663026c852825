/*
 * Holds six integer combat stats in Unity-serialized fields behind plain properties. Blocks are
 * combined field by field: copied, compared, added, subtracted, or blended by Interpolate into the
 * receiver. GetProgressData and ParseProgressData move the same values to and from a string-keyed
 * dictionary for saved progress, so their keys must match. The constructor and PreDestroy call the
 * empty Init and Term hooks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Pelrania
{
    [Serializable]
    public class BattlePower
    {
        [SerializeField]
        private	int	_Hp;
		[SerializeField]
        private	int	_MaxHp;
		[SerializeField]
        private	int	_Attack;
		[SerializeField]
        private	int	_Defense;
		[SerializeField]
        private	int	_Magic;
		[SerializeField]
        private	int	_Agility;	// 速度のつもりだが、共通系列の定数とかぶるのでやめた

        public int Hp
        {
			get { return _Hp; }
			set { _Hp = value; }
        }

        public int MaxHp
        {
			get { return _MaxHp; }
			set { _MaxHp = value; }
        }

        public int Attack
        {
			get { return _Attack; }
			set { _Attack = value; }
        }

        public int Defense
        {
			get { return _Defense; }
			set { _Defense = value; }
        }

        public int Magic
        {
			get { return _Magic; }
			set { _Magic = value; }
        }

        public int Agility
        {
			get { return _Agility; }
			set { _Agility = value; }
        }

		public BattlePower()
		{
			Init();
		}

		public void PreDestroy()
		{
			Term();
		}

		private void Init()
		{
		}

		private void Term()
		{
		}

		public void Clear()
		{
			Hp = 0;
			MaxHp = 0;
			Attack = 0;
			Defense = 0;
			Magic = 0;
			Agility = 0;
		}

		/// <summary>
		/// Overwrites all six values; the two objects stay separate afterwards.
		/// </summary>
		public void CopyFrom(BattlePower power)
		{
			solritor.Debug.Assert(power != null);

			Hp = power.Hp;
			MaxHp = power.MaxHp;
			Attack = power.Attack;
			Defense = power.Defense;
			Magic = power.Magic;
			Agility = power.Agility;
		}

		/// <summary>
		/// Value comparison that returns false at the first differing field. It does not override
		/// Equals, so == still compares references.
		/// </summary>
		public bool IsEqual(BattlePower power)
		{
			solritor.Debug.Assert(power != null);

			if (Hp != power.Hp)
			{
				return false;
			}

			if (MaxHp != power.MaxHp)
			{
				return false;
			}

			if (Attack != power.Attack)
			{
				return false;
			}

			if (Defense != power.Defense)
			{
				return false;
			}

			if (Magic != power.Magic)
			{
				return false;
			}

			if (Agility != power.Agility)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Adds each stat of the argument as a delta with no clamping, so Hp can end above MaxHp.
		/// Sub of the same block restores the prior values.
		/// </summary>
		public void Add(BattlePower power)
		{
			solritor.Debug.Assert(power != null);

			Hp += power.Hp;
			MaxHp += power.MaxHp;
			Attack += power.Attack;
			Defense += power.Defense;
			Magic += power.Magic;
			Agility += power.Agility;
		}

		public void Sub(BattlePower power)
		{
			solritor.Debug.Assert(power != null);

			Hp -= power.Hp;
			MaxHp -= power.MaxHp;
			Attack -= power.Attack;
			Defense -= power.Defense;
			Magic -= power.Magic;
			Agility -= power.Agility;
		}

		/// <summary>
		/// Ratio is the fraction of the way from power1 to power2, passed as the numerator over 1.
		/// </summary>
		public void Interpolate(BattlePower power1, BattlePower power2, float ratio)
		{
			Interpolate(power1, power2, ratio, 1f);
		}

		public void Interpolate(BattlePower power1, BattlePower power2,
								float numer, float denom)
		{
			solritor.Debug.Assert(power1 != null);
			solritor.Debug.Assert(power2 != null);
			solritor.Debug.Assert(denom > 0f);

			// With a zero or negative denominator the division is skipped and power1's values are
			// copied.
			if (denom <= 0f)
			{
				CopyFrom(power1);
				return;
			}

			// Each stat is power1 + (power2 - power1) * numer / denom in float, then cast to int,
			// which truncates toward zero. The epsilon lifts results that float error leaves just
			// below a whole number. Example: Hp 10 to 20 with numer 1, denom 3 gives 13.33, stored
			// as 13; with numer 3, denom 3 it gives 20.
			Hp = (int)(power1.Hp + (power2.Hp - power1.Hp) * numer / denom + 0.000001f);
			MaxHp = (int)(power1.MaxHp + (power2.MaxHp - power1.MaxHp) * numer / denom + 0.000001f);
			Attack = (int)(power1.Attack + (power2.Attack - power1.Attack) * numer / denom + 0.000001f);
			Defense = (int)(power1.Defense + (power2.Defense - power1.Defense) * numer / denom + 0.000001f);
			Magic = (int)(power1.Magic + (power2.Magic - power1.Magic) * numer / denom + 0.000001f);
			Agility = (int)(power1.Agility + (power2.Agility - power1.Agility) * numer / denom + 0.000001f);
		}

		public IDictionary GetProgressData()
		{
			IDictionary data = new Dictionary<string, object>();

			data.Add("hp", Hp);
			data.Add("maxHp", MaxHp);
			data.Add("attack", Attack);
			data.Add("defense", Defense);
			data.Add("magic", Magic);
			// Agility is saved under "speed", the key ParseProgressData reads back.
			data.Add("speed", Agility);
			return data;
		}

		public void ParseProgressData(IDictionary data)
		{
			if(data == null)
			{
				return;
			}

            // An absent or null key leaves the current value unchanged. Values pass through
            // ToString and int.Parse, so boxed ints and numeric strings both load, while other
            // text makes int.Parse throw.
            if (data.Contains("hp") && data["hp"] != null)
            {
                Hp = int.Parse(data["hp"].ToString());
            }

            if (data.Contains("maxHp") && data["maxHp"] != null)
            {
                MaxHp = int.Parse(data["maxHp"].ToString());
            }

            if (data.Contains("attack") && data["attack"] != null)
            {
                Attack = int.Parse(data["attack"].ToString());
            }

            if (data.Contains("defense") && data["defense"] != null)
            {
                Defense = int.Parse(data["defense"].ToString());
            }

            if (data.Contains("magic") && data["magic"] != null)
            {
                Magic = int.Parse(data["magic"].ToString());
            }

            if (data.Contains("speed") && data["speed"] != null)
            {
                Agility = int.Parse(data["speed"].ToString());
            }
		}
    }
}
