using System;
using TMPro;
using UnityEngine;
using UnityEngine.Purchasing.MiniJSON;
using UnityEngine.UI;

public class GameStat : MonoBehaviour {
  TextMeshPro activeScore;
  TextMeshPro activeLives;
  long targetScore;
  float displayScore;
  Color32 scoreStillColor;
  Color32 scoreUpdateColor;
  Color32 livesStillColor;
  Color32 livesUpdateColor;
  float scoreColorLerp;
  float livesColorLerp;
  Vector3[] letterBurstPositions;
  int paddlesRemaining;
  GameObject particlePosition;
  /// <summary>
  /// Replaces the text of a text mesh object, burst letters if 'showBurst' is true.
  /// </summary>
  /// <param name="workingText">The TextMeshPro object to assign text to.</param>
  /// <param name="newText">Text to switch out. New letters will be added at the end of the string while removed
  /// letters will be deleted starting at the end of the string.</param>
  /// <param name="showBurst">Triggers a burst of particles to show when a letter is added/removed.</param>
  void SetTextWithBurst(TextMeshPro workingText, string newText, bool showBurst) {
    if (workingText.text == newText) {
      return; // Early exit when we have no changes to make.
    }
    // When adding, the text is set before bursting. When removing, bursts fire before the text
    // shrinks. Indices count from the start of the string.
    if (workingText.text.Length < newText.Length) {
      // We're adding letters.
      int oldLength = workingText.text.Length;
      workingText.text = newText;
      if (showBurst) {
        for(int updateIndex = oldLength; updateIndex < newText.Length; updateIndex++) {
          BurstLetter(updateIndex);
        }
      }
    } else {
      // We're removing letters.
      if (showBurst) {
        for(int updateIndex = newText.Length; updateIndex < workingText.text.Length; updateIndex++) {
          BurstLetter(updateIndex);
        }
      }
      workingText.text = newText;
    }
  }
  /// <summary>
  /// Bursts the Smoke and Confetti particle effects at the letter index.
  /// </summary>
  /// <param name="indexToBurst">The index of the letter to burst.</param>
  void BurstLetter(int indexToBurst) {
    if (letterBurstPositions == null) {
      return;
    }
    // Indices outside the five burst positions are ignored, and nothing bursts while the game is
    // not running.
    if (indexToBurst >= letterBurstPositions.Length || indexToBurst < 0 || Main.gameRunning == false) {
      return;
    }
    if (Main.gameRunning) {
      particlePosition.transform.position = letterBurstPositions[indexToBurst];
      ParticleBurst.FireNextParticleBurst(ParticleBurst.BurstTypes.smokeUI, particlePosition.transform, 10, 1);
      ParticleBurst.FireNextParticleBurst(ParticleBurst.BurstTypes.confettiUI, particlePosition.transform, 100, 0.5f);
    }
  }
  /// <summary>
  /// Resets the lives remaining.
  /// </summary>
  /// <param name="showBursts">Determines wether to show the large burst.</param>
  public void ResetLives(bool showBursts) {
    // Clearing the text first makes SetTextWithBurst treat every heart as newly added.
    activeLives.text = "";
    SetLivesRemainingDisplay(showBursts);
  }
  /// <summary>
  /// Updates the lives remaining display without bursting.
  /// </summary>
  public void SetLivesRemainingDisplay() {
    SetLivesRemainingDisplay(false);
  }
  /// <summary>
  /// Updates the lives remaining display.
  /// </summary>
  /// <param name="showBursts">Determines wether to show the large burst.</param>
  public void SetLivesRemainingDisplay(bool showBursts) {
    // Color32.Lerp clamps its factor. Starting at 1.2, the update colour holds for 0.2 s and then
    // fades back over 1 s.
    livesColorLerp = 1.2f;
    switch (Main.paddlesRemaining) {
      case 0:
        // Dead
        activeLives.text = "💔!";
        BurstLetter(0);
        break;
      case 1:
        SetTextWithBurst(activeLives, "❤", showBursts);
        break;
      case 2:
        SetTextWithBurst(activeLives, "❤❤", showBursts);
        break;
      case 3:
        SetTextWithBurst(activeLives, "❤❤❤", showBursts);
        break;
      case 4:
        SetTextWithBurst(activeLives, "❤❤❤❤", showBursts);
        break;
      case 5:
        // Set directly. Coming down from more than five lives bursts all five hearts; otherwise
        // only the fifth bursts.
        activeLives.text = "❤❤❤❤❤";
        if (showBursts) {
          if (paddlesRemaining > Main.paddlesRemaining) {
            BurstLetter(0);
            BurstLetter(1);
            BurstLetter(2);
            BurstLetter(3);
            BurstLetter(4);
          } else {
            BurstLetter(4);
          }
        }
        break;
      default:
        // Apparently we got more than 5 lives.
        if (Main.paddlesRemaining > 100000) {
          activeLives.text = Settings.GetTranslation("LOTS") + " x ❤";
        } else {
          activeLives.text = Main.paddlesRemaining.ToString("N0") + " x ❤";
        }
        if (showBursts) {
          if (paddlesRemaining > Main.paddlesRemaining) {
            BurstLetter(0);
          } else {
            BurstLetter(1);
            BurstLetter(2);
            BurstLetter(3);
            BurstLetter(4);
          }
        }
        break;
    }
    // Remembers the shown count so Update can detect changes to Main.paddlesRemaining.
    paddlesRemaining = Main.paddlesRemaining;
  }

  void Update() {
    if (activeLives != null) {
      if (paddlesRemaining != Main.paddlesRemaining) {
        SetLivesRemainingDisplay(true);
      }
      if (Utility.FloatEqual(displayScore, targetScore) == false) {
        // The score is lerping, update the UI text.
        if (displayScore < 0.5f) {
          activeScore.text = "◆0";
        } else {
          activeScore.text = "◆" + Mathf.Ceil(displayScore).ToString("N0");
        }
      }
    }
    if (Utility.FloatEqual(displayScore, targetScore) == false) {
      // Reset every frame while counting, so the score stays in the update colour and fades over 1
      // s after it settles.
      scoreColorLerp = 1.5f;
      // Closes 12% of the remaining gap per frame, so the speed depends on frame rate. Counting
      // from 0 to 1000 shows 120, then about 226, and snaps once it is within 0.5.
      displayScore += (targetScore - displayScore) * 0.12f;
      if (Mathf.Abs(displayScore - targetScore) <= 0.5f) {
        displayScore = targetScore;
        activeScore.text = "◆" + Mathf.Ceil(displayScore).ToString("N0");
      }
    }
    if (scoreColorLerp > 0) {
      scoreColorLerp -= Time.deltaTime;
      if (scoreColorLerp <= 0) {
        // -1 stops further fading; the clamped lerp has already applied the still colour.
        scoreColorLerp = -1;
      }
      activeScore.color = Color32.Lerp(scoreStillColor, scoreUpdateColor, scoreColorLerp);
    }
    if (livesColorLerp > 0) {
      livesColorLerp -= Time.deltaTime;
      if (livesColorLerp <= 0) {
        livesColorLerp = -1;
      }
      activeLives.color = Color32.Lerp(livesStillColor, livesUpdateColor, livesColorLerp);
    }
  }
  /// <summary>
  /// Sets up the text for the score and lives and starts scores at zero.
  /// </summary>
  public void Initialize() {
    // An empty object whose transform places the letter bursts.
    particlePosition = new GameObject();
    foreach (Transform childTransform in transform) {
      switch (childTransform.name) {
        case ("scoreText"):
          activeScore = childTransform.gameObject.GetComponent<TextMeshPro>();
          activeScore.font = GameUI.mainFont;
          break;
        case ("livesText"):
          activeLives = childTransform.gameObject.GetComponent<TextMeshPro>();
          activeLives.font = GameUI.mainFont;
          break;
        case("PauseGame"):
          childTransform.gameObject.SetActive(false);
          break;
      }
    }
    scoreStillColor = new Color32(132, 221, 255, 255);
    scoreUpdateColor = new Color32(108, 255, 0, 255);
    livesStillColor = new Color32(255, 192, 203, 255);
    livesUpdateColor = new Color32(255, 20, 147, 255);
    activeScore.color = scoreStillColor;
    activeLives.color = livesStillColor;
    targetScore = 0L;
    displayScore = 0;
    activeScore.text = "◆0";
    activeLives.text = "";
    paddlesRemaining = 0;
    // The procedural pack restores the saved score and lives. TryParse leaves the score at 0 when
    // the stored text does not parse. Burst positions are not set yet, so any burst during this
    // restore is skipped.
    if (Level.currentLevelPackName == "procedural") {
      Main.currentScore = 0L;
      Int64.TryParse(SecurePrefs.GetString("proceduralScore", "0"), out Main.currentScore);
      Main.paddlesRemaining = SecurePrefs.GetInt("proceduralLives", Settings.extraLives);
      Main.activeGameStat.SetScore(Main.currentScore, true);
      Main.activeGameStat.ResetLives(false);
    }
    letterBurstPositions = new Vector3[5];
    SetBurstPositions(4.55f);
  }
  /// <summary>
  /// Sets the position of the letter burst animations.
  /// </summary>
  public void SetBurstPositions(float xOffset) {
    for (int i = 0; i < letterBurstPositions.Length; i++) {
      // Index 0 is rightmost, stepping 0.6 left. An offset of 4.55 gives 4.55, 3.95, 3.35, 2.75
      // and 2.15.
      letterBurstPositions[i] = new Vector3(xOffset - i * 0.6f, (activeLives.transform.position.y) - 0.16f, 0);
    }
  }
  /// <summary>
  /// Sets the score to the score provided. 
  /// </summary>
  /// <param name="newScore">The new score value.</param>
  /// <param name="setImmediate">Determines wether to display the score immediately or count it up to change. False counts up to the new value.</param>
  public void SetScore(long newScore, bool setImmediate) {
    // Setting both values equal stops Update from counting toward the new score.
    if (setImmediate) {
      displayScore = newScore;
      targetScore = newScore;
      activeScore.text = "◆" + Mathf.Ceil(displayScore).ToString("N0");
    }
    SetScore(newScore);
  }
  /// <summary>
  /// Sets the score to the score provided. 
  /// </summary>
  /// <param name="newScore">The new score value.</param>
  public void SetScore(long newScore) {
    targetScore = newScore;
  }
}
