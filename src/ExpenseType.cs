/// <summary>
/// Values are explicit, so keep each number fixed if it is stored or sent elsewhere.
/// </summary>
public enum ExpenseType
{
    // 기타
    None = 0,
    // 소비-사용
    UseInGame = 1,
    // 소비-구매
    UseInShop = 2,
}
