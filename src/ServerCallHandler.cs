/*
 * Declares an empty class that holds no state and defines no behavior.
 */
using System.Security.Cryptography.X509Certificates;
using UnityEngine;

public class ServerCallHandler
{

}
