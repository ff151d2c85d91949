// Shared helpers written once in 011.
