using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using System;
using Cinemachine;
using System.IO;

/// <summary>
/// Used for taking screenshots of a level 
/// </summary>
public class RMGScreenshots : MonoBehaviour
{
    public GameObject CameraGO;                         // The camera object with a camera and pixel perfect camera
    [TextArea]
    public string Path = "D:\\ScreenshotTest\\";        // The path where the screenshots will be stored

    private string directory = "";                      // The full path to save to put in a new folder with the current date 
    private int defaultAssetsPixelsPerUnit;             // Assigned starting pixels per unit to return to at the start of the next level generation
    private Camera screenshotCamera;                    // The camera component of the given camera object
    private PixelPerfectCamera ppCamera;                // The pixel perfect component of the given camera object
    private LevelGenerator generator;                   // Reference to the level generator of this gameobject

    /// <summary>
    /// Stores the starting pixels per unit so every screenshot begins its zoom pass from the same
    /// value.
    /// </summary>
    private void Start() 
    {
        generator = gameObject.GetComponent<LevelGenerator>();
        screenshotCamera = CameraGO.GetComponent<Camera>();
        ppCamera = CameraGO.GetComponent<PixelPerfectCamera>();
        defaultAssetsPixelsPerUnit = ppCamera.assetsPPU;
    }

    /// <summary>
    /// Called to generate and screenshot a level
    /// </summary>
    /// <param name="generateLevel">Whether a level should be generated</param>
    /// <param name="numberOfLevelsToGenerate">How many levels should be generated and screenshotted</param>
    /// <param name="screenshotSuperSize">The multuplier for the screenshot size</param>
    public void ScreenshotLevel(bool generateLevel, int numberOfLevelsToGenerate, int screenshotSuperSize = 6)
    {
        // Another active main camera would render instead, so it is switched off and the
        // screenshot camera is switched on.
        if(Camera.main != CameraGO.GetComponent<Camera>())
        {
            Camera.main.gameObject.SetActive(false);
            CameraGO.SetActive(true);
        }

        // Counting starts at 1, so maxIteration equals the number of screenshots taken.
        StartCoroutine(GenerateAndScreenshot(generateLevel, 1, numberOfLevelsToGenerate, screenshotSuperSize));
    }

    /// <summary>
    /// Generates and screenshots levels depending on the maximum and when to generate a new level
    /// </summary>
    /// <param name="generateLevel">Whether the level will get generated</param>
    /// <param name="currentIteration">The current iteration value</param>
    /// <param name="maxIteration">The maximum amount of iterations</param>
    /// <param name="screenshotSuperSize">The multiplier for the screenshot size</param>
    /// <returns>Coroutine</returns>
    private IEnumerator GenerateAndScreenshot(bool generateLevel, int currentIteration, int maxIteration, int screenshotSuperSize)
    {
        if(generateLevel)
        {
            generator.GenerateMap(false, LevelGenerator.Instance.LevelBiome);
        }

        // Calculates the center of the size of the level and moves the camera to there 
        Vector3Int smallestPosition = generator.Map.GetSmallestTilePosition();
        Vector3Int biggestPosition = generator.Map.GetLargestTilePosition();
        // Integer midpoint of the used tile bounds, e.g. smallest (-10,-4) and biggest (20,8) give
        // (-10,-4) + (15,6) = (5,2). Only x and y move; the camera keeps its z.
        Vector3Int newCenterPosition = smallestPosition + (biggestPosition - smallestPosition)/2;
        CameraGO.transform.position = new Vector3(newCenterPosition.x, newCenterPosition.y, CameraGO.transform.position.z);

        // Pause after moving the camera before the zoom pass reads viewport positions.
        yield return new WaitForSeconds(0.5f);

        // start the screenshot coroutine
        yield return StartCoroutine(ScreenshotCoroutine(screenshotSuperSize));
        // ScreenCapture writes the file at the end of a frame, so this wait lets it finish before
        // the next level replaces the tiles.
        yield return new WaitForSeconds(1);

        // either continue to the next level or stop 
        if(currentIteration++ < maxIteration)
        {
            // currentIteration was compared before its increment, so the chain stops after
            // maxIteration captures, or after one if maxIteration is 1 or less. Every later pass
            // generates a new level, whatever generateLevel was. The next pass is started, not
            // awaited, so this coroutine ends while it runs.
            StartCoroutine(GenerateAndScreenshot(generateLevel: true, currentIteration, maxIteration, screenshotSuperSize));
        }
        else
        {
            Debug.Log("<b>Level Generator:</b> Finished " + maxIteration + " map(s).\n Saved to: " + directory);
        }
    }

    /// <summary>
    /// Takes a screenshot of the generated level
    /// </summary>
    /// <param name="screenshotSuperSize">Multiplier of the default screenshot size</param>
    /// <returns>Coroutine</returns>
    private IEnumerator ScreenshotCoroutine(int screenshotSuperSize)
    {
        // set the pixels per unit to the dafult (aka zoomed in) to later slowly zoom out until the complete level is in frame
        ppCamera.assetsPPU = defaultAssetsPixelsPerUnit;
        // Lets the camera apply the reset zoom before the first fit check.
        yield return new WaitForSeconds(0.1f);

        // start the slow zooming out until the level is fully in frame
        for(int i = defaultAssetsPixelsPerUnit; i > 1; i--)
        {
            // The first pass writes back the default value, so the first real zoom-out happens on
            // the second pass. Each 0.1 s wait lets the check see the new zoom. The zoom never
            // goes below 2, even if the level still does not fit.
            if(NeedsZoomOut(generator.Map))
            {
                ppCamera.assetsPPU = i;
                yield return new WaitForSeconds(0.1f);
            }
            else
            {
                break;
            }
        }

        yield return new WaitForSeconds(0.5f);

        // setup the directory where the screenshots will be saved to
        directory = Path + DateTime.Now.ToString("yyyy-MM-dd") + "\\";
        // One folder per day under Path. Path is joined without a separator, so it must end with
        // one.
        if (!Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }

        // Take the actual screenshot and save it
        ScreenCapture.CaptureScreenshot(directory + "LevelGen_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + "_s" + generator.Seed + ".png", screenshotSuperSize);
    }

    /// <summary>
    /// Checks the level size and the size of the camera fov to see if the full level is in frame
    /// </summary>
    /// <param name="map">The generated map</param>
    /// <returns>True if the level does not fit in frame, false if the full level is in frame</returns>
    private bool NeedsZoomOut(GeneratedMap map) 
    {
        // The level fits only when both opposite corners are on screen.
        Vector3Int[] biggestAndSmallestTilePositions = new Vector3Int[] { map.GetBottomLeftPosition(), map.GetTopRightPosition() };
        // Viewport coordinates run from 0 to 1, so a corner must lie inside [0.05, 0.95] on both
        // axes. This leaves a 5% border on each side; a corner at x = 0.03 forces a zoom-out.
        float gapTop = 0.95f;
        float gapBottom = 0.05f;

        foreach (Vector3Int position in biggestAndSmallestTilePositions)
        {
            Vector3 newPosition = screenshotCamera.WorldToViewportPoint(position);
            if (newPosition.x < gapBottom || newPosition.x > gapTop || newPosition.y < gapBottom || newPosition.y > gapTop) 
            {
                return true;
            }
        }

        return false;
    }
}
