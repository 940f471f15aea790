// Stand-in for the Tenjin attribution SDK: one BaseTenjin per API key; each call prints one line.
using System;
using System.Collections.Generic;
using System.Globalization;

public static class Tenjin
{
    private static Dictionary<string, BaseTenjin> instances = new Dictionary<string, BaseTenjin>();

    public static BaseTenjin getInstance(string apiKey)
    {
        // A serialized string field left empty in a scene is "" in the engine; treat null the same.
        string key = apiKey ?? "";
        Console.WriteLine("[Tenjin] getInstance " + key);
        BaseTenjin instance;
        if (!instances.TryGetValue(key, out instance))
        {
            instance = new BaseTenjin();
            instances[key] = instance;
        }
        return instance;
    }
}

public class BaseTenjin
{
    public void OptIn()
    {
        Console.WriteLine("[Tenjin] OptIn");
    }

    public void OptOut()
    {
        Console.WriteLine("[Tenjin] OptOut");
    }

    public void Connect()
    {
        Console.WriteLine("[Tenjin] Connect");
    }

    public void Transaction(string productId, string currencyCode, int quantity, double unitPrice, string transactionId, string receipt, string signature)
    {
        Console.WriteLine("[Tenjin] Transaction " + productId + " " + currencyCode + " " + quantity + " " + unitPrice.ToString(CultureInfo.InvariantCulture));
    }
}
