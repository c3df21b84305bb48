public enum ProgressBarTargets {
	targetLives,
	targetScore,
	targetTime
}
