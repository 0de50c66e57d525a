// Stand-in for the Firebase SDK: only the namespaces that the handlers' using lines name (a namespace
// in a referenced library exists only through a type in it, hence one empty type each).
namespace Firebase { public static class FirebaseApp { } }
namespace Firebase.Analytics { public static class FirebaseAnalytics { } }
