namespace StubDxf; internal static class Groups {}
