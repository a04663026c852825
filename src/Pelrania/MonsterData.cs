/*
 * Holds one monster's master data as serialized fields: drop rates and drop item IDs, nature,
 * skill IDs, element weaknesses and resistances, base battle power and experience. Properties
 * expose these fields directly. The stat properties such as HP, Attack and Speed have no storage
 * of their own and read and write through BasePower. OnEnable replaces null lists and a null
 * BasePower with empty instances, and EnemyData depends on these members being present when it
 * reads them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pelrania
{
    /// <summary>
    /// モンスター：データ
    /// </summary>
    public class MonsterData : GameData
    {
        [SerializeField]
        private double _DropRate;

        [SerializeField]
        private double _RareDropRate;

        [SerializeField]
        private Essence _Nature;

        [SerializeField]
        private List<string> _Skills;

        [SerializeField]
        private string _RegularCommonDrop;

        [SerializeField]
        private string _RegularRareDrop;

        [SerializeField]
        private string _OverkillCommonDrop;

        [SerializeField]
        private string _OverkillRareDrop;

        /// <summary>
        /// These lists may hold an element more than once; EnemyData turns the number of
        /// occurrences into the value for that element.
        /// </summary>
        [SerializeField]
        private List<SkillElement> _Resistances;

        [SerializeField]
        private List<SkillElement> _Weaknesses;

        [SerializeField]
        private BattlePower _BasePower;

        [SerializeField]
        private int _Experience;

        public MonsterData()
            : base()
        {
        }

        public double DropRate
        {
            get { return _DropRate; }
            set { _DropRate = value; }
        }

        public double RareDropRate
        {
            get { return _RareDropRate; }
            set { _RareDropRate = value; }
        }

        public Essence Nature
        {
            get { return _Nature; }
            set { _Nature = value; }
        }

        /// <summary>
        /// Alias of Nature with no storage of its own; EnemyData reads this name.
        /// </summary>
        public Essence Essence
        {
            get { return Nature; }
            set { Nature = value; }
        }

        public List<string> Skills
        {
            get { return _Skills; }
            set { _Skills = value; }
        }

        public string RegularCommonDrop
        {
            get { return _RegularCommonDrop; }
            set { _RegularCommonDrop = value; }
        }

        public string RegularRareDrop
        {
            get { return _RegularRareDrop; }
            set { _RegularRareDrop = value; }
        }

        public string OverkillCommonDrop
        {
            get { return _OverkillCommonDrop; }
            set { _OverkillCommonDrop = value; }
        }

        public string OverkillRareDrop
        {
            get { return _OverkillRareDrop; }
            set { _OverkillRareDrop = value; }
        }

        public List<SkillElement> Resistances
        {
            get { return _Resistances; }
            set { _Resistances = value; }
        }

        public List<SkillElement> Weaknesses
        {
            get { return _Weaknesses; }
            set { _Weaknesses = value; }
        }

        /// <summary>
        /// Hidden from the inspector but still serialized through _BasePower; the stat properties
        /// below read and write its members.
        /// </summary>
        [HideInInspector]
        public BattlePower BasePower
        {
            get { return _BasePower; }
            set { _BasePower = value; }
        }

        /// <summary>
        /// Setting HP also sets MaxHp to the same value, so assigning HP alone yields a full-health
        /// monster, and setting MaxHP afterwards changes only the maximum. Example: HP = 120 leaves
        /// Hp at 120 and MaxHp at 120.
        /// </summary>
        public int HP
        {
            get { return BasePower.Hp; }
            set
            {
                BasePower.Hp = value;
                BasePower.MaxHp = value;
            }
        }

        public int MaxHP
        {
            get { return BasePower.MaxHp; }
            set { BasePower.MaxHp = value; }
        }

        public int Attack
        {
            get { return BasePower.Attack; }
            set { BasePower.Attack = value; }
        }

        public int Defense
        {
            get { return BasePower.Defense; }
            set { BasePower.Defense = value; }
        }

        public int Magic
        {
            get { return BasePower.Magic; }
            set { BasePower.Magic = value; }
        }

        public int Speed
        {
            // Speed is stored as BasePower.Agility.
            get { return BasePower.Agility; }
            set { BasePower.Agility = value; }
        }

        public int Experience
        {
            get { return _Experience; }
            set { _Experience = value; }
        }

        /// <summary>
        /// 有効なIDか
        /// </summary>
        /// <returns>bool</returns>
        public bool IsValidID()
        {
            return IsValidID(ID);
        }


        /// <summary>
        /// 有効なIDか
        /// </summary>
        /// <param name="id">id</param>
        /// <returns>bool</returns>
        public static bool IsValidID(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return false;
            }
            // Same prefix rule as EnemyData.IsValidID.
            return id.StartsWith("enemy_", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Enable
        /// </summary>
        protected override void OnEnable()
        {
            // Fills in each null reference so that readers such as EnemyData.InitStatus can call
            // Contains, Count and AddRange without null checks. Existing values, including empty
            // ones, are kept.
            if (_BasePower == null)
            {
                _BasePower = new BattlePower();
            }
            if (_Resistances == null)
            {
                _Resistances = new List<SkillElement>();
            }
            if (_Weaknesses == null)
            {
                _Weaknesses = new List<SkillElement>();
            }
            if (_Skills == null)
            {
                _Skills = new List<string>();
            }
        }

        /// <summary>
        /// Disable
        /// </summary>
        void OnDisable()
        {
        }
    }
}
