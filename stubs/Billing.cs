// Stand-in for the app store's billing of the one in-app product (remove ads): it answers unpaid, on the
// next frame as a store's callback would. Only a test's own call to AnswerPaid(true) makes later answers paid.
using System;

public static class Billing
{
    public class Answer
    {
        public bool paid;
        public string productId;
        public string currency;
        public double price;
        public string receipt;
        public string signature;
    }

    private static bool answerPaid;

    public static void Purchase(string productId, Action<Answer> onAnswer)
    {
        Reply("Purchase", productId, onAnswer);
    }

    public static void Restore(string productId, Action<Answer> onAnswer)
    {
        Reply("Restore", productId, onAnswer);
    }

    public static void AnswerPaid(bool paid)
    {
        Console.WriteLine("[Billing] AnswerPaid " + paid);
        answerPaid = paid;
    }

    private static void Reply(string call, string productId, Action<Answer> onAnswer)
    {
        Console.WriteLine("[Billing] " + call + " " + productId + " -> " + (answerPaid ? "paid" : "unpaid"));
        Answer answer = MakeAnswer(productId);
        UnityEngine.Engine.Later(() => onAnswer(answer));
    }

    private static Answer MakeAnswer(string productId)
    {
        Answer answer = new Answer { paid = answerPaid, productId = productId };
        if (answerPaid)
        {
            answer.currency = "USD";
            answer.price = 1.99;
            answer.receipt = "receipt-" + productId;
            answer.signature = "signature-" + productId;
        }
        return answer;
    }
}
