/*
 * Builds two screen-sized light maps for each camera every frame through command buffers. A set of
 * active LightSource objects is seeded from the scene on enable and kept current by
 * LightChangedEvent. Each Update refills the build buffer that runs before forward opaque
 * rendering: every map starts from an ambient blit, and then the sprite meshes of the matching
 * lights are drawn over it. The buffer that runs after everything releases both temporary
 * textures, and shaders read the maps through the global _LightMap and _ShadowedLightMap names.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

[ExecuteInEditMode]
public class LightMap : MonoBehaviour
{
    public Material AmbientMaterial;
    public Color AmbientColor;

    /// <summary>
    /// Holds one build and release buffer pair per camera. AddCommandBuffers replaces the pair's
    /// buffers, while RemoveCommandBuffers detaches them and drops the entry.
    /// </summary>
    private Dictionary<Camera, CamBuffers> buffers = new Dictionary<Camera, CamBuffers>();
    /// <summary>
    /// A HashSet, so repeated on events for the same light still add it only once.
    /// </summary>
    private HashSet<LightSource> cachedLights = new HashSet<LightSource>();
    private Material ambientMaterialInst;
    private Camera gameCamera;
    private Camera editorCamera;

    private MaterialPropertyBlock props;

    /// <summary>
    /// These look up the ID on every access. PropertyToID returns the same int for the same name,
    /// so the build and release buffers refer to the same texture.
    /// </summary>
    private int spriteLightMapId { get { return Shader.PropertyToID("_LightMap"); } }
    private int groundLightMapId { get { return Shader.PropertyToID("_ShadowedLightMap"); } }
    private int enableShadowsId { get { return Shader.PropertyToID("_EnableShadows"); } }

    private void OnEnable()
    {
        LightSource[] lights = FindObjectsOfType<LightSource>();
        cachedLights.Clear();
        foreach (LightSource light in lights)
        {
            cachedLights.Add(light);
        }

        GameEvents.Events.instance.AddListener<GameEvents.LightChangedEvent>(onLightChanged);

        gameCamera = GetComponent<Camera>();
        // The ambient color is pushed into the material copy only in play mode, and only after
        // Awake has made that copy.
        if (ambientMaterialInst != null && Application.isPlaying)
        {
            this.ambientMaterialInst.color = AmbientColor;
        }
        
        AddCommandBuffers(gameCamera);
    }
    private void OnDisable()
    {
        GameEvents.Events.instance.RemoveListener<GameEvents.LightChangedEvent>(onLightChanged);
        
        RemoveCommandBuffers(editorCamera);
        RemoveCommandBuffers(gameCamera);
    }
    private void Awake()
    {
        if (AmbientMaterial != null)
        {
            ambientMaterialInst = new Material(AmbientMaterial);
        } 
        else
        {
            if (gameCamera != null)
                Debug.LogWarning("Assign an ambient material to "+ gameCamera.gameObject.name + "'s LightMap component.");
        }
    }
   
    private void Update()
    {
        refreshLights();
    }

    /// <summary>
    /// Set membership follows the event's IsOn flag, and events that would not change the set are
    /// ignored.
    /// </summary>
    private void onLightChanged(GameEvents.LightChangedEvent e)
    {
        bool on = e.IsOn;
        if (on && !cachedLights.Contains(e.Light))
        {
            cachedLights.Add(e.Light);
        }
        else if (!on && cachedLights.Contains(e.Light))
        {
            cachedLights.Remove(e.Light);
        }
    }

    /// <summary>
    /// Refilling the already-attached buffers every frame picks up lights added or removed since
    /// the last frame, as well as the camera's current pixel size.
    /// </summary>
    private void refreshLights()
    {
        if (editorCamera != null && buffers.ContainsKey(editorCamera))
        {
            beforeForwardOpaque(editorCamera, buffers[editorCamera].BuildMaps);
            afterEverything(buffers[editorCamera].ReleaseMaps);
        }

        if (gameCamera != null && buffers.ContainsKey(gameCamera))
        {
            beforeForwardOpaque(gameCamera, buffers[gameCamera].BuildMaps);
            afterEverything(buffers[gameCamera].ReleaseMaps);
        }
    }

    private void AddCommandBuffers(Camera cam)
    {
        if (cam == null)
            return;

        if (!buffers.ContainsKey(cam))
            buffers.Add(cam, new CamBuffers());

        buffers[cam].BuildMaps = new CommandBuffer();
        buffers[cam].BuildMaps.name = "BuildLightMaps";
        buffers[cam].ReleaseMaps = new CommandBuffer();
        buffers[cam].ReleaseMaps.name = "ReleaseLightMaps";

        cam.AddCommandBuffer(CameraEvent.BeforeForwardOpaque, buffers[cam].BuildMaps);
        cam.AddCommandBuffer(CameraEvent.AfterEverything, buffers[cam].ReleaseMaps);
    }

    private void RemoveCommandBuffers(Camera cam)
    {
        if (cam == null)
            return;

        if (buffers.ContainsKey(cam))
        {
            cam.RemoveCommandBuffer(CameraEvent.BeforeForwardOpaque, buffers[cam].BuildMaps);
            cam.RemoveCommandBuffer(CameraEvent.AfterEverything, buffers[cam].ReleaseMaps);
            buffers.Remove(cam);
        }
    }

    private class CamBuffers { public CommandBuffer BuildMaps; public CommandBuffer ReleaseMaps; }

    /// <summary>
    /// The sprite map takes lights with AffectSprites and _EnableShadows set to 0, and the ground
    /// map takes lights with AffectGround and _EnableShadows set to 1, so a light with both flags
    /// is drawn into both maps. Each map is first filled with the ambient material, so unlit pixels
    /// keep the ambient color.
    /// </summary>
    private CommandBuffer beforeForwardOpaque(Camera bufferCam, CommandBuffer buffer)
    {
        buffer.Clear();
        //note - we're locking into screen space, so no need to generate mips
        buffer.GetTemporaryRT(spriteLightMapId, bufferCam.pixelWidth, bufferCam.pixelHeight);
        buffer.SetRenderTarget(spriteLightMapId);
        buffer.Blit(BuiltinRenderTextureType.None, spriteLightMapId, ambientMaterialInst);
        buffer.SetGlobalFloat(enableShadowsId, 0);
        foreach (var light in cachedLights)
            if (light.AffectSprites)
                drawSpriteRenderer(buffer, light.SpriteRenderer, light.SpriteMaterials, light.Mesh);
        buffer.GetTemporaryRT(groundLightMapId, bufferCam.pixelWidth, bufferCam.pixelHeight);
        buffer.SetRenderTarget(groundLightMapId);
        buffer.Blit(BuiltinRenderTextureType.None, groundLightMapId, ambientMaterialInst);
        buffer.SetGlobalFloat(enableShadowsId, 1);
        foreach (var light in cachedLights)
            if (light.AffectGround)
                drawSpriteRenderer(buffer, light.SpriteRenderer, light.SpriteMaterials, light.Mesh);
        return buffer;
    }

    /// <summary>
    /// Releases the textures by property ID, matching the GetTemporaryRT calls in the same frame's
    /// build buffer.
    /// </summary>
    private CommandBuffer afterEverything(CommandBuffer buffer)
    {
        buffer.Clear();
        buffer.ReleaseTemporaryRT(spriteLightMapId);
        buffer.ReleaseTemporaryRT(groundLightMapId);
        return buffer;
    }

    /// <summary>
    /// Lights without a built mesh are skipped. The shared property block first takes the
    /// renderer's own properties and then its tint as _RendererColor. Material i draws submesh i,
    /// and pass -1 draws every pass of that material.
    /// </summary>
    private void drawSpriteRenderer(CommandBuffer buffer, SpriteRenderer renderer, Material[] materials, Mesh sprMesh)
    {
        if (sprMesh == null)
            return;
        if (props == null)
            props = new MaterialPropertyBlock();

        renderer.GetPropertyBlock(props);
        
        props.SetColor("_RendererColor", renderer.color);
        for (int i = 0; i < materials.Length; i++)
        {
            
            buffer.DrawMesh(sprMesh, renderer.transform.localToWorldMatrix, materials[i], i, -1, props);
        }
    }
}
