/*
 * Holds the state of one attack on the tactic map: graph, attacker and owner, weapon, origin and
 * pivot nodes, directions, range, AoE pattern, per-stage sub-contexts and the hits produced.
 * Instances come from StaticPooler through Pool and go back through Dispose, and Reset returns
 * every field to its defaults. Complementary attacks link to a base through BaseAttack, and
 * destructible AoEs are gathered on the base. Ability checks go through a shared unit cache, then
 * a per-context cache, then the attacker and weapon. Queued pre-process routines run in insertion
 * order through PerformPreProcess.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.ValleLia.Weapons;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap {
  public class AttackContext: IPoolable, IDisposable {

    /// <summary>
    /// Pairs a queued routine with the asset that queued it, so HasPreProcess can tell whether a
    /// given source has already added one.
    /// </summary>
    private struct SPreProcess {
      public RentetorScriptableObject source;
      public IEnumerator routine;
    }

    private ExtendGraphContext _extendGraph;
    private AttackRangeContext _range;
    private AoeContext         _aoe;
    private TargetsContext     _targets;
    private TargetsDataContext        _targetsData;
    private List<AttackContext>       _complementaryAttacks;
    private List<AttackContext>       _previousAttacks;
    private List<AttackContext>       _destructibleAOEs;
    private List<HitContext>          _hits;
    private Dictionary<Ability, bool> _abilityCache;
    private List<SPreProcess>         _preProcess;

    /// <summary>
    /// Stores ComputeHasAbility results per ability for this context. Reset clears it so a reused
    /// pooled instance doesn't answer with the previous attacker's results.
    /// </summary>
    private Dictionary<Ability, bool> AbilityCache => this._abilityCache
                                                   ?? ( this._abilityCache = new Dictionary<Ability, bool>( 100 ) );

    private List<SPreProcess> PreProcess => this._preProcess ?? ( this._preProcess = new List<SPreProcess>( 5 ) );

    public TacticMapGraph         Graph              { get; private set; }
    public ExtendGraphContext     ExtendGraph        => this._extendGraph     ?? ( this._extendGraph     = new ExtendGraphContext () );
    public CharacterInstance      Attacker           { get; private set; }
    public CharacterInstance      Owner              { get; private set; }
    public WeaponInstance         Weapon             { get; private set; }
    public AttackContext          BaseAttack         { get; private set; }
    public List<AttackContext>    ComplementaryAttacks  => this._complementaryAttacks  ?? ( this._complementaryAttacks  = new List<AttackContext>( 5 ) );
    public List<AttackContext>    PreviousAttacks       => this._previousAttacks       ?? ( this._previousAttacks       = new List<AttackContext>( 5 ) );
    public List<AttackContext>    DestructibleAOEs      => this._destructibleAOEs      ?? ( this._destructibleAOEs      = new List<AttackContext>( 5 ) );
    /// <summary>
    /// True for any context with a base set, whether through AddComplementaryAttack or SetBase.
    /// </summary>
    public bool                   IsComplementaryAttack => this.BaseAttack != null;
    public Node                   Origin             { get; private set; }
    public Node                   Pivot              { get; private set; }
    public EDirection             Direction          { get; private set; }
    public EDirection             TargetHitDirection { get; private set; }
    public AoEPatron              AoePatron          { get; private set; }
    public Vector2Int             Range              { get; private set; }
    public AttackRangeContext     RangeContext       => this._range ?? ( this._range = new AttackRangeContext () );
    public AoeContext             AoeContext         => this._aoe ?? ( this._aoe = new AoeContext () );
    public TargetsContext         TargetsContext     => this._targets ?? ( this._targets = new TargetsContext () );
    public TargetsDataContext     TargetsDataContext    => this._targetsData ?? ( this._targetsData = new TargetsDataContext () );
    public List<HitContext>       Hits               => this._hits ?? ( this._hits = new List<HitContext> () );

    private string _overrideWeaponSuffix;
    public string OverrideWeaponSuffix => _overrideWeaponSuffix;

    /// <summary>
    /// A non-empty override wins, and otherwise the weapon sheet's suffix is used. With no override
    /// and no weapon, the override value itself (null or empty) is returned.
    /// </summary>
    public string AttackWeaponSuffix {
      get {
        if ( string.IsNullOrEmpty (_overrideWeaponSuffix) && Weapon.IsNotNull()) {
          return Weapon.Sheet.AttackerWeaponSystemSuffix;
        }
				
        return _overrideWeaponSuffix;
      }
    }

    public int  Cost             { get; private set; }
    public bool IsDummy          { get; private set; }
    public bool PlayAnim         { get; private set; }
    public bool IgnoreCameraFocus   { get; set; }
    public bool IsDelayedHit     { get; private set; }
    public bool HasBeenExecuted  { get; private set; }
    public bool IsSpecialAction { get; set; }
    public bool IsPathAndAttackSpecialAction { get; set; }
    public EAttackType AttackType { get; set; }
    public SPerpetualAction PerpetualAction { get; set; }
    public bool NoHitAnim { get; set; }

    public Fx.FxHandle  AttackFx { get; set; }
    public AudioEvent   Sfx      { get; set; }
    /// <summary>
    /// Each owned list is copied into a pooled list and cleared before the copies are freed. That
    /// way the freeing loop never walks a list that a complementary attack's own Reset edits
    /// through its BaseAttack.
    /// </summary>
    internal void Reset () {
      if ( !this._destructibleAOEs.IsNullOrEmpty() ) {
        AttackContext baseAoe = this.GetBase();
        using ( this._destructibleAOEs.Pool( out List<AttackContext> destructibleAOEsToReturn ) ) {
          this._destructibleAOEs.Clear();
          // These AoEs were also registered on the base by AddDestructibleAOE, so they are removed
          // there too; ?. skips this when there is no base.
          baseAoe?.DestructibleAOEs.RemoveRange( destructibleAOEsToReturn );

          destructibleAOEsToReturn.FreeAndClear();
        }
      }

      if ( !this._complementaryAttacks.IsNullOrEmpty() ) {
        using ( this._complementaryAttacks.Pool( out List<AttackContext> complementaryAOEsToReturn ) ) {
          this._complementaryAttacks.Clear();

          complementaryAOEsToReturn.FreeAndClear();
        }
      }

      this.Graph           = null;
      this.Attacker        = null;
      this.Owner           = null;
      this.Weapon          = null;
      this.AoePatron       = null;
      this.Direction       = EDirection.none;
      this.TargetHitDirection = EDirection.none;
      this.Range           = Vector2Int.zero;
      // Detaches this context from its base's list before the link is dropped.
      this.BaseAttack?.ComplementaryAttacks.Remove( this );
      this.BaseAttack      = null;
      _overrideWeaponSuffix = null;
      // Going through the lazy getters, these lines allocate any sub-context or list still null.
      // After Reset they all exist except the complementary and destructible lists, which are read
      // through their fields above.
      this.ExtendGraph.Clear();
      this.PreviousAttacks.Clear();
      this.Hits.FreeAndClear();
      this.AbilityCache.Clear();
      this.Origin          = null;
      this.Pivot           = null;
      this.RangeContext.Reset();
      this.AoeContext.Reset();
      this.TargetsContext.Reset();
      this.TargetsDataContext.Reset();
      this.Cost            = 1;
      this.PlayAnim        = true;
      this.IsDummy         = false;
      this.IgnoreCameraFocus  = false;
      this.IsDelayedHit    = false;
      this.HasBeenExecuted = false;
      this.IsSpecialAction = false;
      this.IsPathAndAttackSpecialAction = false;
      this.AttackType = EAttackType.Standard;
      this.PerpetualAction = default;
      this.NoHitAnim = false;
      this.AttackFx = null;
      this.Sfx = null;
      PreProcess.Clear();
    }

    internal void PostProcess () {
      // Hands this context to its graph, so Graph must be set before calling.
      Graph.PostProcess( this );
    }

    /// <summary>
    /// Add a Complementary attack to this AttackContext.
    /// (examples: sequence attack, multiple random hits)
    /// </summary>
    public void AddComplementaryAttack (AttackContext attack) {
      // The back-link is set first, so the added attack reports IsComplementaryAttack and its
      // Reset can later remove it from this list.
      attack.BaseAttack = this;
      this.ComplementaryAttacks.Add( attack );
    }

    /// <summary>
    /// Flattens one level: aoe and the AoEs it had already collected go onto the base's list,
    /// skipping nulls and duplicates, and aoe's own list is emptied. This context's list gains only
    /// aoe itself. For example, if aoe holds B and C, the base gains aoe, B and C, and aoe ends
    /// with none.
    /// </summary>
    internal void AddDestructibleAOE (AttackContext aoe) {
      using ( PoolableList<AttackContext>.Pool( out List<AttackContext> destructibleAOEList ) ) {
        destructibleAOEList.Add( aoe );
        if ( !aoe.DestructibleAOEs.IsNullOrEmpty() ) {
          foreach ( AttackContext d in aoe.DestructibleAOEs ) {
            destructibleAOEList.Add( d );
          }

          aoe.DestructibleAOEs.Clear();
        }

        this.GetBase().DestructibleAOEs.AddRangeNotNullNoDuplicate( destructibleAOEList );
        this.DestructibleAOEs.AddNotNullNoDuplicate( aoe );
      }
    }

    internal void AddHit (HitContext hitContext) {
      this.Hits.Add( hitContext );
    }

    public void SetExecuted () {
      this.HasBeenExecuted = true;
    }

    public bool TryReset (
      TacticMapGraph newGraph,
      CharacterInstance newAttacker,
      Node     newOrigin,
      Node     newPivot
    ) {
      // The early exit needs all four tests together: same graph, same attacker, same origin and
      // same pivot. Any other mix resets and returns true.
      if ( this.Graph    == newGraph
           && this.Attacker == newAttacker
           && this.Origin   == newOrigin
           && this.Pivot    == newPivot ) {
        return false;
      }

      // After Reset, the owner is set to the attacker, the weapon is the attacker's equipped
      // weapon, and the AoE pattern comes from that weapon. A null attacker leaves both null, and
      // SetAttacker leaves Range at zero.
      Reset();
      this.Graph           = newGraph;
      SetAttacker( newAttacker );
      this.Owner           = newAttacker;
      this.Weapon          = newAttacker?.EquippedWeapon;
      this.AoePatron       = this.Weapon?.Aoe;
      this.Origin          = newOrigin;
      this.Pivot           = newPivot;

      // Only pivots absent from NodesHash go into ExtendGraph, which Reset has just cleared.
      if ( newPivot != null && newGraph != null && !newGraph.NodesHash.Contains( newPivot ) ) {
        //Pivot can be outside the map (OutOfBounds) but still needs to be hash in the Graph
        this.ExtendGraph.AddNode( newPivot );
      }

      return true;
    }

    public void SetIsDummy (bool dummy, bool playAnim = true) {
      this.IsDummy  = dummy;
      this.PlayAnim = playAnim;
    }

    public void SetIsDelayed (bool delayed) {
      this.IsDelayedHit = delayed;
    }

    public void Copy (AttackContext original) {
      Reset();
      // Reset runs first, so TryReset gets past its early exit unless the original's graph,
      // attacker, origin and pivot are all null, matching the cleared fields.
      TryReset (original.Graph, original.Attacker, original.Origin, original.Pivot);
      // Only the graph extension and the range, AoE and targets sub-contexts are copied. Range and
      // AoePatron are rederived from the attacker, while direction, cost, flags, hits and
      // TargetsDataContext stay at their Reset defaults.
      ExtendGraph.Copy (original.ExtendGraph);
      RangeContext.Copy (original.RangeContext);
      AoeContext.Copy (original.AoeContext);
      TargetsContext.Copy (original.TargetsContext);
    }

    public void ClearRangeOtherDirections () {
      // Passes the current Direction, so SetDirection has to run first for this to act on the
      // intended direction.
      this.RangeContext.ClearOtherDirections( this.Direction );
    }

    public void FillNodesInRange (List<Node> nodes) {
      // Appends without clearing, so the caller's list keeps whatever it already held.
      nodes.AddRange( this.RangeContext.Nodes );
    }

    public void SetCost (int cost) {
      this.Cost = cost;
    }

    /// <summary>
    /// Lookup order: a null ability gives false, then the shared UnitAbilityCache for the attacker
    /// is asked, then this context's cache. Only when both miss does ComputeHasAbility run, and its
    /// result is stored here. A hit in the shared cache is returned as is, without consulting the
    /// weapon.
    /// </summary>
    public bool HasAbility (Ability ability) {
      if ( ability.IsNull() ) {
        return false;
      }

      if ( UnitAbilityCache.TryGetHasAbility( this.Attacker, ability, out bool result ) ) {
        return result;
      }

      if ( this.AbilityCache.TryGetValue( ability, out bool hasAbility ) ) {
        return hasAbility;
      }

      hasAbility = this.ComputeHasAbility( ability );

      this.AbilityCache[ability] = hasAbility;

      return hasAbility;
    }

    public bool HasAnyAbility (List<Ability> abilities) {
      // A null or empty list gives false.
      if ( abilities.IsNullOrEmpty() ) {
        return false;
      }

      foreach ( Ability ability in abilities ) {
        if ( this.HasAbility( ability ) ) {
          return true;
        }
      }

      return false;
    }

    public void SetOverrideAttackWeaponSuffix (string attackWeaponSuffix) {
      _overrideWeaponSuffix = attackWeaponSuffix;
    }

    public void SetBase (AttackContext attack) {
      this.BaseAttack = attack;
    }

    public void SetAttacker (CharacterInstance attacker) {
      this.Attacker = attacker;
      this.Range    = attacker.IsNotNull() ? attacker.AttackRange : Vector2Int.zero;
    }

    public void SetOwner (CharacterInstance owner) {
      if ( owner.IsNull() ) {
        // A null owner is logged as an error but still assigned.
        Debug.LogError( "Attack null SetOwner" );
      }

      this.Owner = owner;
    }

    public void SetRange (Vector2Int range) {
      this.Range = range;
    }

    public void SetDirection (EDirection direction) {
      SetDirection( direction, direction.Reverse() );
    }

    public void SetDirection (EDirection direction, EDirection targetHitDirection) {
      this.Direction       = direction;
      this.TargetHitDirection = targetHitDirection;
    }

    public void SetAoePatron (AoEPatron patron) {
      this.AoePatron = patron;
    }

    public void AppendPreProcess (IEnumerator routine, RentetorScriptableObject source) {
      var sPreProcess = new SPreProcess {
        source  = source,
        routine = routine
      };

      // Entries from the same source are accepted more than once; HasPreProcess is the only check
      // by source.
      this.PreProcess.Add( sPreProcess );
    }

    public bool HasPreProcess (RentetorScriptableObject source) {
      foreach ( SPreProcess pre in this.PreProcess ) {
        if ( pre.source == source ) {
          return true;
        }
      }

      return false;
    }

    public IEnumerator PerformPreProcess () {
      // Yields each stored routine in turn, so a coroutine runner finishes one before starting the
      // next. The list is cleared only by Reset, not here.
      foreach ( SPreProcess pre in this.PreProcess ) {
        yield return pre.routine;
      }
    }

    public void ForceSetPivot (Node pivot) {
      this.Pivot = pivot;
    }

    /// <summary>
    /// Override <see cref="object.ToString"/>
    /// </summary>
    ///
    public override string ToString () {
      // Reading ComplementaryAttacks and DestructibleAOEs below allocates their lists if they are
      // still null.
      string str = $"{this.Attacker} | Target {this.Pivot?.Coordinates}";
      if ( this.BaseAttack != null ) {
        str += " | NOT BASE";
      }

      if ( !this.ComplementaryAttacks.IsNullOrEmpty() ) {
        str += $" | {this.ComplementaryAttacks.Count} complementaries";
      }

      if ( !this.DestructibleAOEs.IsNullOrEmpty() ) {
        str += $" | {this.DestructibleAOEs.Count} destructible AOEs";
      }

      return str;
    }

    private bool ComputeHasAbility (Ability ability) {
      if ( this.Attacker.IsNotNull() ) {
        // An ability cancelled on the attacker gives false even if the weapon grants it; otherwise
        // the attacker or the weapon having it is enough.
        if ( this.Attacker.IsAbilityCancelled( ability ) ) {
          return false;
        }

        if ( this.Attacker.HasAbility( ability ) ) {
          return true;
        }
      }

      if ( this.Weapon.IsNotNull() && this.Weapon.HasAbility( ability ) ) {
        return true;
      }

      return false;
    }

    public void Prepare () {}

    public void ResetElement () {
      this.Reset();
    }

    public void Dispose () {
      // Hands the instance back to StaticPooler, so a using block returns it on exit.
      StaticPooler.Free( this );
    }

    public static AttackContext Pool (CharacterInstance unit, TacticMapGraph graph) {
      AttackContext attackContext = StaticPooler<AttackContext>.Get();
      // Attacker and Graph are set directly, bypassing SetAttacker. Range, Owner and Weapon
      // therefore keep whatever values the pooled instance already had.
      attackContext.Attacker = unit;
      attackContext.Graph    = graph;
      return attackContext;
    }
  }
}
