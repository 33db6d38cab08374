public enum WatchplantState {
    Open,
    Closing,
    Closed,
}
