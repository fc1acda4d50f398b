/*
 * Maps lowercase Latin letters to strings of common Chinese surname characters, in both simplified
 * and traditional forms, whose pinyin begins with that letter. A surname's initial can be found by
 * checking which string contains its first character.
 */
using System.Collections.Generic;
using System.Windows;

namespace ContactShare
{
    public class ChinesePinyin
    {
        
        /// <summary>
        /// There are no entries for 'e', 'i', 'u' or 'v', so reading those keys with the indexer
        /// throws KeyNotFoundException; TryGetValue avoids this. Because the dictionary is public
        /// and mutable, callers can add letters. Adding an existing letter again throws.
        /// </summary>
        public Dictionary<char, string> PinyinDict = new Dictionary<char, string>();

        public ChinesePinyin()
        {
            PinyinDict.Add('a', "艾");
            PinyinDict.Add('b', "白暴边邊包班宝寶巴毕畢卞");
            PinyinDict.Add('c', "陳陈曹蔡程崔常从從成池查");
            PinyinDict.Add('d', "鄧邓董杜丁段戴窦竇达達刁");
            PinyinDict.Add('f', "馮冯范傅付傅方富丰豐");
            PinyinDict.Add('g', "郭高顧顾龔龚国國管关關古谷公甘葛");
            PinyinDict.Add('h', "黃黄胡何韓韩侯賀贺郝华華呼洪霍");
            PinyinDict.Add('j', "蔣蒋姜金賈贾江纪紀姬");
            PinyinDict.Add('k', "孔康");
            PinyinDict.Add('l', "李劉刘林羅罗梁呂吕盧卢陸陆廖雷龍龙黎賴赖连連蓝藍");
            PinyinDict.Add('m', "馬马孟毛莫");
            PinyinDict.Add('n', "牛年那南聂聶");
            PinyinDict.Add('o', "欧歐");
            PinyinDict.Add('p', "彭潘皮");
            PinyinDict.Add('q', "秦邱錢钱喬乔齐齊丘祁");
            PinyinDict.Add('r', "任荣榮阮");
            PinyinDict.Add('s', "孫孙宋蘇苏沈石史邵盛单單师師司沙舒萨薩");
            PinyinDict.Add('t', "唐田陶覃湯汤同涂童");
            PinyinDict.Add('w', "王吳吴魏汪韋韦萬万武文伍卫衛");
            PinyinDict.Add('x', "徐謝谢許许蕭肖萧夏熊薛嚮向曏习習");
            PinyinDict.Add('y', "楊杨袁于余葉叶姚尹閻闫阎嚴严易伊燕元");
            PinyinDict.Add('z', "張张趙赵周朱鄭郑曾鍾钟鄒邹藏");
        }
        
    }
}
