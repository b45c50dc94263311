{"records":[
{"room":"NR1_1","pid1":18000123,"pid2":2002,"p1_result":"W","p1_coin_change":900,"p1_coins":10900,"p2_coin_change":-1000,"p2_coins":4000,"reason":"nor_end","zone":"NR1","ratio":1,"created":"2024-05-02 21:10","duration":125,"p1_rank_point":1512,"p1_rank_change":12,"p2_rank_point":1388,"p2_rank_change":-12},
{"room":"ER1_7","pid1":3003,"pid2":18000123,"p1_result":"W","p1_coin_change":1800,"p1_coins":22800,"p2_coin_change":-2000,"p2_coins":10000,"reason":"resign","zone":"ER1","ratio":2,"created":"2024-05-02 20:41","duration":48,"p1_rank_point":1720,"p1_rank_change":10,"p2_rank_point":1500,"p2_rank_change":-10},
{"room":"NR1_3","pid1":18000123,"pid2":4004,"p1_result":"D","p1_coin_change":0,"p1_coins":12000,"p2_coin_change":0,"p2_coins":8000,"reason":"nor_tiup","zone":"NR1","ratio":1,"created":"2024-05-01 19:02","duration":600,"p1_rank_point":1510,"p1_rank_change":0,"p2_rank_point":1490,"p2_rank_change":0}
]}
