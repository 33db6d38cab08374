public enum TaskCompletionType {
    AnyOrder,
    InOrder
}
