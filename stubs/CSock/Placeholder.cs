namespace CSock { }
