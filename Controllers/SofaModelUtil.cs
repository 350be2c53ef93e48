/*
 * Applies a fabric's texture to one sofa part's renderer and records the choice in
 * sofaEntry.parts, which are matched to renderers by name. SwitchMaterialForTexture first falls
 * back to the default fabric. It then stores the fabric id and sets the texture, tiling and gloss.
 * ScaleMaterial stores the tiling on the matching part and applies it. Unless callUpdateAction is
 * false, GlobalEvents.SofaMaterialUpdatedAction fires after either the default-texture path or the
 * normal path.
 */
using System;
using System.Linq;
using PelraTro.SelteVelCore;
using PelraTro.SelteVelCore.Data.Entry;
using UnityEngine;

namespace Controllers
{
    public class SofaModelUtil
    {
        public static void SwitchMaterialForTexture(SofaEntry sofaEntry, Renderer pieceRenderer, FabricEntry fabricEntry, bool callUpdateAction = true)
        {
            // A part matches when its partName equals the renderer's name; an empty parts list
            // skips the search and yields null.
            var partFound = sofaEntry.parts.Count > 0 ? sofaEntry.parts.FirstOrDefault(t => t.partName.Equals(pieceRenderer.name)) : null;
                
            if (fabricEntry == null)
            {
                // A null fabric is replaced by the default fabric, which can itself be null.
                fabricEntry = DataContainer.Fabrics.GetDefaultFabric();
            }

            // The fabric id is recorded even when the fabric is missing or its texture is not
            // loaded yet, so the part keeps its assignment.
            if (fabricEntry == null || !fabricEntry.IsLoaded)
            {
                if (partFound == null)
                {
                    partFound = new SofaEntry.SofaPart()
                    {
                        fabricId = fabricEntry == null ? "0" : fabricEntry.id,
                        partName = pieceRenderer.name,
                        steady = false
                    };
                    sofaEntry.parts.Add(partFound);
                }
                else
                {
                    partFound.fabricId = fabricEntry == null ? "" : fabricEntry.id;
                }
            }
            
            if (fabricEntry == null)
            {
                // With no fabric at all, the renderer gets the shared default texture at 1x1
                // tiling, and the update event still fires.
                pieceRenderer.material.mainTexture = DatabaseUI.Instance.defaultTextureFabric;
                pieceRenderer.material.mainTextureScale = new Vector2(1, 1);
                if (callUpdateAction)
                {
                    GlobalEvents.SofaMaterialUpdatedAction(sofaEntry);
                }
                return;
            }
            
            if (fabricEntry.IsLoaded)
            {
                if (partFound == null)
                {
                    partFound = new SofaEntry.SofaPart()
                    {
                        fabricId = fabricEntry == null ? "" : fabricEntry.id,
                        partName = pieceRenderer.name,
                        steady = false
                    };
                    sofaEntry.parts.Add(partFound);
                }
                else
                {
                    partFound.fabricId = fabricEntry == null ? "" : fabricEntry.id;
                }
                Debug.Log("Set material for part: " + partFound.partName + " : " + fabricEntry.id);
                
                pieceRenderer.material.color = Color.white;
                pieceRenderer.material.mainTexture = fabricEntry.GetTexture(ImageQuality.FullSize);
                
                // A model scale factor more than 0.01 away from 1 tiles by the reciprocal rapport
                // size; for example, width 2 and height 4 give tiling (0.5, 0.25).
                if (Math.Abs(sofaEntry.modelScaleFactor - 1f) > 0.01f)
                {
                    ScaleMaterial(sofaEntry, pieceRenderer, new Vector2((1f / fabricEntry.rapportSizeWidth), (1f / fabricEntry.rapportSizeHeight)));
                }
                else
                {
                    // Sizes with magnitude of 2 or less leave the tiling untouched.
                    if (fabricEntry.textureApplyingSize.magnitude > 2f)
                    {
                        if (fabricEntry.textureApplyingSize.x > fabricEntry.textureApplyingSize.y)
                        {
                            // For example, size (74, 37) gives scaleFactor 37/74 = 0.5 and base
                            // vector (1, 2), so the tiling is (0.5, 1) times the fixed constant
                            // product.
                            var scaleFactor = 37f / fabricEntry.textureApplyingSize.x;
                            ScaleMaterial(sofaEntry, pieceRenderer, new Vector2((fabricEntry.textureApplyingSize.x / fabricEntry.textureApplyingSize.x), (fabricEntry.textureApplyingSize.x / fabricEntry.textureApplyingSize.y)) * scaleFactor * 0.3465f * 1.452f * 1.2f * 0.93f);
                        }
                        else
                        {
                            // For example, size (36, 72) gives scaleFactor 36/72 = 0.5 and base
                            // vector (2, 1), so the tiling is (1, 0.5) times the same constants.
                            var scaleFactor = 36f / fabricEntry.textureApplyingSize.y;
                            ScaleMaterial(sofaEntry, pieceRenderer, new Vector2((fabricEntry.textureApplyingSize.y / fabricEntry.textureApplyingSize.x), (fabricEntry.textureApplyingSize.y / fabricEntry.textureApplyingSize.y)) * scaleFactor * 0.3465f * 1.452f * 1.2f * 0.93f);
                        }    
                    }
                }
                

                // A ready metal map turns on the gloss-map keyword and uses fixed glossiness 0.5
                // and metallic 1.
                if (fabricEntry.texturesStorage.ContainsKey(ImageQuality.MetalMap) && fabricEntry.texturesStorage[ImageQuality.MetalMap].IsReadyToUse)
                {
                    pieceRenderer.material.EnableKeyword("_METALLICGLOSSMAP");
                    pieceRenderer.material.SetTexture("_GlossinessMap", fabricEntry.texturesStorage[ImageQuality.MetalMap].IsReadyToUse ? fabricEntry.texturesStorage[ImageQuality.MetalMap].Texture : null);
                    pieceRenderer.material.SetFloat("_Glossiness", 0.5f);
                    pieceRenderer.material.SetFloat("_Metallic", 1);
                }
                else
                {
                    // Without a metal map, glossiness and metallic both come from the fabric's
                    // value, capped at 0.5.
                    pieceRenderer.material.SetTexture("_GlossinessMap", null);
                    pieceRenderer.material.SetFloat("_Glossiness", Mathf.Min(0.5f, fabricEntry.textureApplyingGlossiness));
                    pieceRenderer.material.SetFloat("_Metallic", Mathf.Min(0.5f, fabricEntry.textureApplyingGlossiness));
                }
                
                Session.SessionInfo.AddWatchedFabric(fabricEntry);
            }
            else
            {
                // A fabric that exists but is not loaded shows the default texture at 1x1 tiling
                // until it is applied again.
                pieceRenderer.material.mainTexture = DatabaseUI.Instance.defaultTextureFabric;
                pieceRenderer.material.mainTextureScale = new Vector2(1, 1);
            }

            if (callUpdateAction)
            {
                GlobalEvents.SofaMaterialUpdatedAction(sofaEntry);
            }
        }

        /// <summary>
        /// Creates the part entry with a null fabric id when it is missing, stores the tiling on
        /// it, and copies that tiling to the material's mainTextureScale.
        /// </summary>
        public static void ScaleMaterial(SofaEntry sofaEntry, Renderer pieceRenderer, Vector2 tiling)
        {
            var partFound = sofaEntry.parts.FirstOrDefault(t => t.partName.Equals(pieceRenderer.name));
                
            if (partFound == null)
            {
                partFound = new SofaEntry.SofaPart()
                {
                    fabricId = null,
                    partName = pieceRenderer.name,
                    steady = false,
                    tiling = tiling
                };
                sofaEntry.parts.Add(partFound);
            }
            else
            {
                partFound.tiling = tiling;
            }

            pieceRenderer.material.mainTextureScale = partFound.tiling;
        }
    }
}
