using System.Collections.Generic;
using System.Linq;
using Raytrace2D;
using UnityEngine;

[ExecuteInEditMode]
public class LightSource : MonoBehaviour
{
    public bool AffectSprites;
    public bool AffectGround;
    public bool CastShadows;
    public bool Realtime;
    public float Height;
    public Transform ProjectedOnGround;


    private const float downsampleFactor = 2.5f;
    private const float rawTileSize = 32f;
    /// <summary>
    /// 32 / 2.5 = 12.8 shadow-map cells per world unit.
    /// </summary>
    private const float tileSize = rawTileSize / downsampleFactor;
    private int shadowMapWidth, shadowMapHeight;
    private Material[] _spriteMaterials;
    private SpriteRenderer _spriteRenderer;
    private Sprite currentSprite;
    private TextureMaps.ShadowMap shadowMap;


    public Material[] SpriteMaterials
    {
        get
        {
            // Outside play mode the materials are re-read on every access, so inspector edits are
            // picked up.
            if (_spriteMaterials == null || !Application.isPlaying)
            {
                _spriteMaterials = SpriteRenderer.sharedMaterials;
            }
            return _spriteMaterials;
        }
    }
    public SpriteRenderer SpriteRenderer
    {
        get
        {
            if (_spriteRenderer == null)
            {
                _spriteRenderer = GetComponent<SpriteRenderer>();
            }
            return _spriteRenderer;
        }
    }
    public Color Color
    {
        get { return SpriteRenderer.color; }
        set { SpriteRenderer.color = value; }
    }
    public Mesh Mesh
    {
        get; private set;
    }

    private bool inUse
    {
        get { return SpriteRenderer != null && SpriteRenderer.sprite != null; }
    }
    

    private void Awake()
    {
        if (ProjectedOnGround == null)
        {
            ProjectedOnGround = transform;
        }
        // Without a sprite there is nothing to draw or bake, so the object deactivates itself and
        // shadowMap stays null.
        if (inUse)
        {
            var tex = SpriteRenderer.sprite.texture;
            // For example, a 100x60 texture gives a 40x24 shadow map.
            shadowMap = new TextureMaps.ShadowMap(Mathf.RoundToInt(tex.width / downsampleFactor), Mathf.RoundToInt(tex.height / downsampleFactor));
            shadowMapWidth = shadowMap.width;
            shadowMapHeight = shadowMap.height;
        }
        else
        {
            gameObject.SetActive(false);
        }
    }
    private void Update()
    {
        createMesh();
    }
    private void OnEnable()
    {
        // Forced because OnDisable destroyed the previous mesh.
        createMesh(true);
        refreshLights(true);
    }
    private void OnDisable()
    {
        refreshLights(false);
        // DestroyImmediate also works in edit mode, where Destroy cannot be used.
        DestroyImmediate(Mesh);
    }
    private void OnDestroy()
    {
        if (shadowMap != null)
        {
            shadowMap.Dispose();
        }
    }
    private void createMesh(bool force = false)
    {
        if (SpriteRenderer.sprite != null && (force || currentSprite != SpriteRenderer.sprite))
        {
            currentSprite = SpriteRenderer.sprite;
            Mesh = new Mesh();
            // Sprite vertices are 2D, so z stays 0.
            Mesh.vertices = SpriteRenderer.sprite.vertices.Select(v => new Vector3(v.x, v.y)).ToArray();
            // Sprite triangles are ushort indices, while Mesh.triangles needs int.
            Mesh.triangles = SpriteRenderer.sprite.triangles.Select(v => (int)v).ToArray();
            Mesh.uv = SpriteRenderer.sprite.uv;
        }
    }
    public void OnCasterDestroyed(ShadowCaster caster)
    {
        shadowMap.RemoveCaster(caster);
        shadowMap.Apply();
    }

    public void Bake()
    {
        // These are the corner at index (0,0) and the opposite corner at (width,height), one cell
        // past the last index.
        var shadowMaxCoords = ShadowMapToWorld(new GridVector(0, 0));
        var shadowMinCoords = ShadowMapToWorld(new GridVector(shadowMap.width, shadowMap.height));
        var tracer = new RayTracer(this, shadowMaxCoords, shadowMinCoords);

        var tex = SpriteRenderer.sprite.texture;
        var casters = new List<ShadowCaster>(10);
        for (int x = 0; x < shadowMap.width; ++x)
        {
            for (int y = 0; y < shadowMap.height; ++y)
            {
                GridVector shadowMapVector = new GridVector(x, y);
                Vector3 worldPos = ShadowMapToWorld(shadowMapVector);
                
                //no shadows: make the pixel completely visible.
                if (CastShadows == false || tex.GetPixel(Mathf.RoundToInt(x * downsampleFactor), Mathf.RoundToInt(y * downsampleFactor)).a < 0.01f)
                    shadowMap.SetStaticVisibility(shadowMapVector.X, shadowMapVector.Y, true);
                //static geometry hides the pixel
                else if (!tracer.IsLitStatic(worldPos))
                    shadowMap.SetStaticVisibility(shadowMapVector.X, shadowMapVector.Y, false);
                //some casters occlude the pixel
                else if (!tracer.IsLitDynamic(worldPos, casters))
                {
                    foreach (ShadowCaster caster in casters)
                    {
                        shadowMap.AddCasterAtPixel(shadowMapVector.X, shadowMapVector.Y, caster);
                    }
                }
                //no casters occlude the pixel
                else
                    shadowMap.SetNoCasters(shadowMapVector.X, shadowMapVector.Y);

                // Clear list of casters between ray tracings
                casters.Clear();
            }
        }

        // Applied once after every cell is written.
        shadowMap.Apply();

        var props = new MaterialPropertyBlock();
        SpriteRenderer.GetPropertyBlock(props);
        // Set through a property block so the shared material is left unchanged.
        props.SetTexture("_ShadowMap", shadowMap.Texture);
        SpriteRenderer.SetPropertyBlock(props);
    }
    public bool IsInRange(Collider2D c)
    {
        var shadowMaxCoords = ShadowMapToWorld(new GridVector(0, 0));
        var shadowMinCoords = ShadowMapToWorld(new GridVector(shadowMap.width, shadowMap.height));
        // True when c overlaps the shadow map's world rectangle. Only c's own layer is queried.
        return Physics2D.OverlapAreaAll(shadowMaxCoords, shadowMinCoords, 1 << c.gameObject.layer).Contains(c);
    }

    //Refreshes the list of lights in the LightMap.
    private void refreshLights(bool newState)
    {
        // OnDisable passes false. On enable, the light counts as on only if both the component and
        // its object are active.
        bool isOn = newState && enabled && gameObject.activeInHierarchy;
        GameEvents.Events.instance.Raise(new GameEvents.LightChangedEvent {
            Light = this,
            IsOn = isOn
        });
    }

    //These functions are used when we're baking light maps.
    //We use the shadowMap to store both bool values and ShadowCaster references.
    //So, we convert from positions in world space into indices in the shadowMap in 3 steps: 
    //First, we convert from positions to shadowmap coords relative to the center of the shadow map array.
    //Then, to normal array indices, where [0,0] is the upper left instead of the center.
    //Finally, we convert from indices into actual array positions by adding half of the array width/height, to account for [0,0] being in the center.
    private Vector3 ShadowMapToWorld(GridVector pos)
    {
        // With width 40, index 0 becomes cell -20, which is -20 / 12.8 = -1.5625 units left of the
        // light. Index 20 is the light's position.
        int shadowX = pos.X - shadowMapWidth / 2;
        int shadowY = pos.Y - shadowMapHeight / 2;

        return new Vector3(shadowX / tileSize + transform.position.x, shadowY / tileSize + transform.position.y);
    }

    private GridVector WorldToShadowMap(Vector3 pos)
    {
        float shadowX = (pos.x - transform.position.x) * tileSize;
        float shadowY = (pos.y - transform.position.y) * tileSize;

        // Inverse of ShadowMapToWorld, rounded to the nearest cell. Positions beyond the map give
        // indices outside 0..width-1.
        return new GridVector(Mathf.RoundToInt(shadowX + shadowMapWidth / 2), Mathf.RoundToInt(shadowY + shadowMapHeight / 2));
    }
}
