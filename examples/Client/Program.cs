// Does a COM client's part (there is no COM here): Client HOST PORT USER PASSWORD
using System;
using AppServerBridge;

// The using block disposes the proxy when the program ends, including on the early return after a
// failed login.
using (var proxy = new AppServerProxy())
{
    // Host and port must be set before any other call; the tests expect a COMException from a
    // proxy that skips this.
    proxy.Set_Appserver(args[0], args[1]);
    int login = proxy.ProgramLogin(new object[] { args[2], args[3] }, out object dataOut, out string error);
    Console.WriteLine($"ProgramLogin: {login} {error}");
    if (login != 0)
        return;

    // Both are passed by ref, so they must be variables; the tests show a DBNull.Value parameters
    // coming back as "".
    object ownerData = "", parameters = DBNull.Value;
    // Delta is an array of row arrays, and each inner array is appended as one row of the
    // "Clients" provider.
    proxy.AS_ApplyUpdates("Clients", new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } }, 0, out int errorCount, ref ownerData);
    // Count -1 asks for every row, and the result is an object[] whose items are the row arrays.
    var rows = (object[])proxy.AS_GetRecords("Clients", -1, out int recsOut, 0, "", ref parameters, ref ownerData);
    foreach (object[] row in rows)
        Console.WriteLine("Row: " + string.Join(", ", row));
    Console.WriteLine("BuscarFechaServidor: " + proxy.BuscarFechaServidor());
}
