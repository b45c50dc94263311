{
"1":[{"rank":1,"nick":"Lucky Tiger","v1":1250000,"v2":0,"v3":0},{"rank":2,"nick":"Red General","v1":980000,"v2":0,"v3":0},{"rank":3,"nick":"Black Horse","v1":455000,"v2":0,"v3":0},{"rank":4,"nick":"Pawn Star","v1":120500,"v2":0,"v3":0}],
"2":[{"rank":1,"nick":"Red General","v1":812,"v2":40,"v3":205},{"rank":2,"nick":"Lucky Tiger","v1":640,"v2":31,"v3":300}],
"3":[{"rank":1,"nick":"Pawn Star","v1":88000,"v2":0,"v3":0},{"rank":2,"nick":"Black Horse","v1":61500,"v2":0,"v3":0}],
"4":[{"rank":1,"nick":"Black Horse","v1":95,"v2":3,"v3":20},{"rank":2,"nick":"Pawn Star","v1":70,"v2":9,"v3":33}],
"5":[{"rank":1,"nick":"Red General","v1":2480,"v2":0,"v3":0},{"rank":2,"nick":"Lucky Tiger","v1":1960,"v2":0,"v3":0},{"rank":3,"nick":"Black Horse","v1":1210,"v2":0,"v3":0}]
}
