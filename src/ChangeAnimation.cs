/*
 * Draws one equipment slot's sprite over a character's animation. Each LateUpdate it takes the
 * sprite currently on the SpriteRenderer, turns that sprite's name suffix into a key through a
 * hash cache, and swaps in the equipped item's sprite with that name. Equipment events and SetItem
 * fill or clear the slot, and the fog system hides both the renderer and the parent collider
 * through IsClipped.
 */
using UnityEngine;
using System.Collections.Generic;

public class ChangeAnimation : MonoBehaviour, ICharacter, FogSystem.IFogClipped
{
  [SerializeField]
  private EquipmentType type;
  /// <summary>
  /// True only while an item of this slot's type with at least one sprite is equipped.
  /// </summary>
  private bool isEnabled;
  private bool isClipped;
  private Collider2D coll;
  private SpriteRenderer sr;
  private IEquipment item;
  private Character character;
  private Dictionary<string, Sprite> sprites;
  /// <summary>
  /// Maps a sprite's hash to the item sprite name that should replace it; rebuilt on each equip of
  /// a matching item.
  /// </summary>
  private Dictionary<int, string> frameHashes;
  private int lastFrameHash;

  public bool IsClipped
  {
    get
    {
      return isClipped;
    }
    set
    {
      // if stored in team, never auto hide
      if ((null != GameState.Team) && !GameState.Team.Contains(character))
      {
        isClipped = value;
      }
    }
  }

  public Vector3 Center{
    get{
      return transform.position;
    }
  }

  void Awake()
  {
    // The collider comes from the parent object, if there is one, and is turned on or off with
    // clipping.
    coll = (transform.parent != null) ? transform.parent.GetComponent<Collider2D>() : null;
    sr = GetComponent<SpriteRenderer>();
    isEnabled = false;
  }

  void Start ()
  {
    updateSprite();
    
    // For example, sibling index 2 gives sortingOrder -2, so later siblings draw behind earlier
    // ones on the same layer.
    sr.sortingOrder = transform.GetSiblingIndex() * -1;

    GameEvents.Events.instance.Raise(new GameEvents.FogToggleClippingEvent
    {
      Clipped = this
    });
  }

  void OnDestroy()
  {
    GameEvents.Events.instance.Raise(new GameEvents.FogToggleClippingEvent
    {
      Clipped = this
    });
	}

  void OnEnable()
  {
    GameEvents.Events.instance.AddListener<GameEvents.ReplaceEquipmentEvent>(onReplaceEquipment);
    GameEvents.Events.instance.AddListener<GameEvents.RemoveEquipmentEvent>(onRemoveEquipment);
	}

  void OnDisable()
  {
    GameEvents.Events.instance.RemoveListener<GameEvents.ReplaceEquipmentEvent>(onReplaceEquipment);
    GameEvents.Events.instance.RemoveListener<GameEvents.RemoveEquipmentEvent>(onRemoveEquipment);
  }

  void LateUpdate()
  {
    updateSprite();
  }

  public void SetCharacter(Character details)
  {
    character = details;
  }

  public void SetType(EquipmentType t)
  {
    type = t;
  }

  public void SetItem(IEquipment item)
  {
    equipItem(item);
  }

  void onReplaceEquipment(GameEvents.ReplaceEquipmentEvent e)
  {
    // ToAdd is passed even when null, which equipItem treats as clearing the slot; this happens
    // when the removed item had this slot's type.
    if((character == e.Character) && ((null != e.ToAdd) || ((null != e.ToRemove) && (e.ToRemove.Type == type))))
    {
      equipItem(e.ToAdd);
    }
  }

  void onRemoveEquipment(GameEvents.RemoveEquipmentEvent e)
  {
    if((character == e.Character) && (e.ToRemove.Type == type))
    {
      item = null;
      isEnabled = false;
    }
  }

  void equipItem(IEquipment e)
  {
    if((null != e) && (e.Type == type)) {
      item = e;
      isEnabled = (item.Sprites.Length > 0);
      sprites = new Dictionary<string, Sprite>();
      frameHashes = new Dictionary<int, string>();
      // Dictionary.Add throws if two of the item's sprites share a name.
      foreach(Sprite s in item.Sprites) {
        sprites.Add(s.name, s);
      }
      updateSprite();
    }
    else if((null == e) || (e.Type == type)) {
      item = null;
      isEnabled = false;
    }

    if((item != null) && (item.Type == EquipmentType.Floor))
    {
      sr.sortingLayerName = "Environment Below";
      sr.sortingOrder = 100;
    }

    // Pre-hashes the item's own sprites, so a frame already showing an item sprite still resolves
    // to a key on the next LateUpdate.
    buildCache();
  }

  void buildCache()
  {
    if(item == null) { return; }

    foreach(Sprite f in item.Sprites)
    {
      addSpriteHashCode(f);
    }
  }

  string getFrameName(int currentFrameHash)
  {
    if(null == frameHashes)
    {
      frameHashes = new Dictionary<int, string>();
    }

    if(frameHashes.ContainsKey(currentFrameHash))
    {
      return frameHashes[currentFrameHash];
    }
    else
    {
      // Hashes not yet seen are computed from the renderer's current sprite and cached.
      return addSpriteHashCode(sr.sprite);
    }
  }
  
  string addSpriteHashCode(Sprite sprite) {
    int spriteHash = sprite.GetHashCode();
    int startOfFrameNameIndex = -1;
    string frameName = "";
    string name = sprite.name;
    string itemId = "";

    // For example, a sprite named body_walk_03 yields frame 03 and key SpriteID_03. Names
    // containing deathAnim get an empty key, so updateSprite leaves those frames unchanged.
    if(!name.Contains("deathAnim")) {
      for(int i=name.Length-1; i>=0;i--) {
        if(name[i] == '_') {
          startOfFrameNameIndex = i+1;
          frameName = name.Substring(startOfFrameNameIndex);
          break;
        }
      }

      item.Gender = character.Gender;
      itemId = item.SpriteID + "_" + frameName;
    }
    // Only the first key computed for a hash is kept.
    if(!frameHashes.ContainsKey(spriteHash)) {
      frameHashes.Add(spriteHash, itemId);
    }
    return itemId;
  }

  void updateSprite()
  {
    // The renderer shows only with an item equipped and the object unclipped; the parent collider
    // follows clipping alone.
    sr.enabled = (isEnabled && !isClipped);

    if(null != coll)
    {
      coll.enabled = !isClipped;
    }

    int currentFrameHash = (null != sr.sprite) ? sr.sprite.GetHashCode() : 0;

    if(isEnabled && item != null && 
      item.Sprites != null && item.Sprites.Length != 0 && 
      sr.sprite != null)
    {
      string frame = getFrameName(currentFrameHash);
      // The swap happens only if the key names one of the item's sprites.
      if(!string.IsNullOrEmpty(frame) && sprites.ContainsKey(frame)) {
        sr.sprite = sprites[frame];
      }
      lastFrameHash = currentFrameHash;
    }
  }
}
