internal class FirstpassPlaceholder { }
