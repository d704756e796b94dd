/*
 * Wraps either an IEntity or a Destructible and tags it with an ETargetType once, at construction,
 * so callers can read the typed field or use the TryGetEntity methods instead of casting each
 * time. Values come from the two constructors or from the implicit conversions, which route into
 * them. The setters are private, so a value keeps its contents after it is built.
 */
using Sirenix.OdinInspector;

namespace Rentetor.ValleLia.TacticMap
{
    using Attack;
    using Props;
    
    /// <summary> Allows to avoid performing casts that can fail every time an IEntity or Destructible usage is required. </summary>
    public struct SEntity : System.IEquatable<SEntity>
    {
#region Accessors.
        
        [TabGroup("Main"), ShowInInspector]
        private ETargetType _entityType;
        public ETargetType entityType
        { get { return _entityType; } private set { _entityType = value; } }
        
        [TabGroup("Main"), ShowInInspector]
        private IEntity _entity;
        public IEntity entity
        { get { return _entity; } private set { _entity = value; } }

        [TabGroup("Main"), ShowInInspector]
        private Destructible _destructible;
        public Destructible destructible
        { get { return _destructible; } private set { _destructible = value; } }
        
        /// <summary>
        /// True for a default value, and for an SEntity built from a null IEntity.
        /// </summary>
        public bool isEmpty
        { get { return entity == null && destructible == null; } }
        
#endregion Accessors.
        
        public SEntity(IEntity            entity) : this() { this.entity        = entity;                     destructible = null;                     entityType = GetEntityType(entity); }
        /// <summary>
        /// Also fills entity from the destructible's CharacterInstance, so isEmpty is false and
        /// TryGetEntity&lt;TEntity&gt; can still find a character behind a destructible.
        /// </summary>
        public SEntity(Destructible destructible) : this() { this.destructible = destructible; this.entity = destructible.CharacterInstance; entityType = ETargetType.Destructible;     }
        
        /// <summary>
        /// A direct cast, so it throws InvalidCastException when the stored entity is not a
        /// TEntity.
        /// </summary>
        public TEntity GetEntity<TEntity>() where TEntity : IEntity => (TEntity)entity;

        public bool TryGetEntity<TEntity>(out TEntity entity) where TEntity : IEntity
        {
            // The type pattern fails on null, so an empty value returns false with a default out
            // value.
            if (this.entity is TEntity goodEntity)
            {
                entity = goodEntity;
                return true;
            }
            entity = default(TEntity); return false;
        }
        public bool TryGetEntity(out Destructible entity)
        { entity = this.destructible; return entity != null; }

        /// <summary>
        /// The tag picks the field, so a destructible prints itself rather than its
        /// CharacterInstance.
        /// </summary>
        public override string ToString()
        { return entityType == ETargetType.Destructible ? destructible?.ToString() : entity?.ToString(); }

        /// <summary>
        /// Casting to IEntity picks the IEntity constructor, which sets the tag through
        /// GetEntityType.
        /// </summary>
        public static implicit operator SEntity(CharacterInstance       entity    ) => new SEntity((IEntity       )entity    );
        public static implicit operator SEntity(VehicleInstance         entity    ) => new SEntity((IEntity       )entity    );
        public static implicit operator SEntity(BossInstance            entity    ) => new SEntity((IEntity       )entity    );
        public static implicit operator SEntity(MinerInstance           entity    ) => new SEntity((IEntity       )entity    );
        public static implicit operator SEntity(Destructible            destructible) => new SEntity(          destructible);

        private static ETargetType GetEntityType(IEntity entity)
        {
            switch (entity)
            {
                case CharacterInstance _    : return ETargetType.Character;
                case VehicleInstance _      : return ETargetType.Vehicle;
                case BossInstance _         : return ETargetType.BossModule;
                case MinerInstance _        : return ETargetType.Miner;
                // Any other IEntity, including null, is tagged Destructible.
                default                     : return ETargetType.Destructible;
            }
        }

        public bool Equals(SEntity other)
        {
            // All three parts must match, and the two fields are compared by reference.
            return entityType == other.entityType && ReferenceEquals(entity, other.entity) && ReferenceEquals(destructible, other.destructible);
        }
    }
}
